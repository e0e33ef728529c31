using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Printers.Interface;
using Printers.Other;

namespace Printers.PrinterTypes
{
    /// <summary>
    /// A printer reached through the Windows print spooler by its name. Text and images wait in a
    /// queue and raw commands in a byte buffer; both reach the spooler as RAW documents.
    /// </summary>
    public abstract class WinPrinter : BasePrinter
    {
        private readonly Queue<object> _stringBuffer = new Queue<object>();
        private byte[] _buffer = new byte[0];
        private bool _isOpen;

        public abstract string PrinterName { get; set; }

        public override int BaudRate { get; set; }

        public override int ReadWriteTimeout { get; set; }

        public override bool IsOpen => _isOpen;

        /// <summary>
        /// Throws PortNotOpen when the spooler does not open the printer.
        /// </summary>
        public override void Open()
        {
            IntPtr handle;
            if (!Win32.OpenPrinter(PrinterName, out handle, IntPtr.Zero))
                throw new PrinterException(StatusCode.PortNotOpen);
            Win32.ClosePrinter(handle);
            _isOpen = true;
        }

        /// <summary>
        /// Whatever waits in the queue and the buffer is dropped.
        /// </summary>
        public override void Close()
        {
            _isOpen = false;
            _stringBuffer.Clear();
            _buffer = new byte[0];
        }

        public override bool Identify()
        {
            return InstalledPrinter.GetPrinter(PrinterName) != null;
        }

        /// <summary>
        /// Command and data go to the byte buffer, or, unbuffered, go out after the queue and the
        /// buffer. Throws Busy when closed and FailArguments on a null command.
        /// </summary>
        public virtual void SendCommand(byte[] command, byte[] data = null, bool sendToBuffer = true)
        {
            if (!IsOpen)
                throw new PrinterException(StatusCode.Busy);
            if (command == null)
                throw new PrinterException(StatusCode.FailArguments);
            var bytes = data == null ? command : command.Concat(data).ToArray();
            if (sendToBuffer)
            {
                _buffer = _buffer.Concat(bytes).ToArray();
                return;
            }
            WriteToPrinter(QueueToBytes());
            WriteBuffer();
            WriteToPrinter(bytes);
        }

        public virtual void SendString(string data, bool sendToBuffer = true)
        {
            SendString(data, 0, sendToBuffer);
        }

        /// <summary>
        /// Buffered, the text joins the queue with its style (1 bold, 2 italic, 3 underline).
        /// Unbuffered, the queue is printed, then cut when CuttAfterPrint is set.
        /// </summary>
        public virtual void SendString(string data, int styleType, bool sendToBuffer = true)
        {
            if (sendToBuffer)
            {
                _stringBuffer.Enqueue(new[] { data, styleType.ToString(CultureInfo.InvariantCulture) });
                return;
            }
            var bytes = QueueToBytes();
            if (CuttAfterPrint)
                bytes = bytes.Concat(PrinterCommands.ESC_i).ToArray();
            WriteToPrinter(bytes);
        }

        public virtual void SendImage(Bitmap image)
        {
            _stringBuffer.Enqueue(image);
        }

        /// <summary>
        /// Sends the byte buffer; it is cleared only after a successful write.
        /// </summary>
        public void WriteBuffer()
        {
            if (!IsOpen)
                throw new PrinterException(StatusCode.Busy);
            if (_buffer.Length == 0)
                return;
            WriteToPrinter(_buffer);
            _buffer = new byte[0];
        }

        /// <summary>
        /// Empties the queue: text in the current encoding, images as GS v 0 raster blocks.
        /// </summary>
        private byte[] QueueToBytes()
        {
            var result = new List<byte>();
            while (_stringBuffer.Count > 0)
            {
                var item = _stringBuffer.Dequeue();
                var text = item as string[];
                if (text != null)
                {
                    result.AddRange((Encoding ?? DefaultEncoding ?? System.Text.Encoding.Default).GetBytes(text[0]));
                    continue;
                }
                var image = item as Bitmap;
                if (image != null)
                {
                    var size = GetImageSize(image, 8);
                    var widthBytes = size.X / 8;
                    result.AddRange(new byte[] { 29, 118, 48, 0, (byte)(widthBytes & 0xFF), (byte)(widthBytes >> 8), (byte)(size.Y & 0xFF), (byte)(size.Y >> 8) });
                    result.AddRange(ImageToArray(image, 8));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// One RAW spooler document; nothing is sent for no bytes. Any failure throws FailCommand.
        /// </summary>
        protected void WriteToPrinter(byte[] bytes)
        {
            if (bytes.Length == 0)
                return;
            var written = false;
            var unmanaged = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, unmanaged, bytes.Length);
                IntPtr handle;
                if (Win32.OpenPrinter(PrinterName, out handle, IntPtr.Zero))
                {
                    if (Win32.StartDocPrinter(handle, 1, new Win32.DOCINFOA { pDocName = Name, pDataType = "RAW" }))
                    {
                        if (Win32.StartPagePrinter(handle))
                        {
                            int count;
                            written = Win32.WritePrinter(handle, unmanaged, bytes.Length, out count);
                            Win32.EndPagePrinter(handle);
                        }
                        Win32.EndDocPrinter(handle);
                    }
                    Win32.ClosePrinter(handle);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(unmanaged);
            }
            if (!written)
                throw new PrinterException(StatusCode.FailCommand);
        }
    }
}
