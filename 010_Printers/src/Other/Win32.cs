using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Printers.Other
{
    /// <summary>
    /// Plain stand-in for the device end of the Windows spooler (winspool.drv OpenPrinter ...
    /// WritePrinter): a printer is a device, so nothing is sent on; every RAW document written to
    /// a printer is kept, by printer name, so it can be read back with GetDocuments.
    /// </summary>
    public static class Win32
    {
        private static readonly object Locker = new object();
        /// <summary>
        /// OpenHandles maps a handle to its printer name. OpenDocuments holds a document's bytes
        /// between StartDocPrinter and EndDocPrinter.
        /// </summary>
        private static readonly Dictionary<IntPtr, string> OpenHandles = new Dictionary<IntPtr, string>();
        private static readonly Dictionary<IntPtr, List<byte>> OpenDocuments = new Dictionary<IntPtr, List<byte>>();
        private static readonly Dictionary<string, List<byte[]>> Documents = new Dictionary<string, List<byte[]>>(StringComparer.OrdinalIgnoreCase);
        private static int _lastHandle;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        public static bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd)
        {
            hPrinter = IntPtr.Zero;
            if (string.IsNullOrEmpty(szPrinter))
                return false;
            lock (Locker)
            {
                // Handles count up from 1 and are never zero, so IntPtr.Zero remains the failure
                // value.
                hPrinter = new IntPtr(++_lastHandle);
                OpenHandles[hPrinter] = szPrinter;
            }
            return true;
        }

        public static bool ClosePrinter(IntPtr hPrinter)
        {
            lock (Locker)
            {
                return OpenHandles.Remove(hPrinter);
            }
        }

        public static bool StartDocPrinter(IntPtr hPrinter, int level, DOCINFOA di)
        {
            lock (Locker)
            {
                if (!OpenHandles.ContainsKey(hPrinter))
                    return false;
                // A second StartDocPrinter on the same handle drops the unfinished document.
                OpenDocuments[hPrinter] = new List<byte>();
                return true;
            }
        }

        public static bool EndDocPrinter(IntPtr hPrinter)
        {
            lock (Locker)
            {
                List<byte> document;
                if (!OpenDocuments.TryGetValue(hPrinter, out document))
                    return false;
                OpenDocuments.Remove(hPrinter);
                var name = OpenHandles[hPrinter];
                if (!Documents.ContainsKey(name))
                    Documents[name] = new List<byte[]>();
                // Stored as its own array, so the stored document cannot change afterwards.
                Documents[name].Add(document.ToArray());
                return true;
            }
        }

        public static bool StartPagePrinter(IntPtr hPrinter)
        {
            lock (Locker)
            {
                // Pages are not tracked; both page calls only check that a document is open.
                return OpenDocuments.ContainsKey(hPrinter);
            }
        }

        public static bool EndPagePrinter(IntPtr hPrinter)
        {
            return StartPagePrinter(hPrinter);
        }

        public static bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten)
        {
            dwWritten = 0;
            lock (Locker)
            {
                List<byte> document;
                if (!OpenDocuments.TryGetValue(hPrinter, out document))
                    return false;
                // The bytes are copied at once, so the caller may free pBytes after the call. A
                // negative dwCount throws OverflowException.
                var bytes = new byte[dwCount];
                Marshal.Copy(pBytes, bytes, 0, dwCount);
                document.AddRange(bytes);
                dwWritten = dwCount;
                return true;
            }
        }

        /// <summary>
        /// The RAW documents the printer has received, oldest first.
        /// </summary>
        public static List<byte[]> GetDocuments(string printerName)
        {
            lock (Locker)
            {
                List<byte[]> documents;
                // Returns a copy of the list, so callers cannot add to or remove from the stored
                // documents. An unknown printer gives an empty list.
                return Documents.TryGetValue(printerName, out documents) ? new List<byte[]>(documents) : new List<byte[]>();
            }
        }
    }
}
