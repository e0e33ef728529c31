/*
 * Registers or unregisters a COM server DLL in-process. The DLL is loaded with LoadLibrary, its
 * DllRegisterServer or DllUnregisterServer export is looked up, and that export is called through
 * a stdcall delegate. The outcome counts as success only when the export returns zero. Register
 * and Unregister differ only in the export name they pass to Process.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceManager
{
    public static class ComAssemblyManager
    {
        /// <summary>
        /// Matches the parameterless exports, which return an HRESULT as an unsigned 32-bit value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate UInt32 DllRegUnRegApi();

        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string strLibraryName);

        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 FreeLibrary(IntPtr hModule);

        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        public static bool Register(string path)
        {
            return Process("DllRegisterServer", path);
        }

        public static bool Unregister(string path)
        {
            return Process("DllUnregisterServer", path);
        }

        private static bool Process(string ipProcName, string path)
        {
            var hModule = LoadLibrary(path);
            if (hModule == IntPtr.Zero)
            {
                Console.WriteLine("Unable to load DLL : {0:S}.", path);
                return false;
            }

            var apiProcAddress = GetProcAddress(hModule, ipProcName);
            if (apiProcAddress == IntPtr.Zero)
            {
                Console.WriteLine("Unable to get required API from DLL.");
                return false;
            }

            var apiDelegate = (DllRegUnRegApi)Marshal.GetDelegateForFunctionPointer(apiProcAddress, typeof(DllRegUnRegApi));
            var hr = apiDelegate();

            // The library is freed only after the call returns, because the delegate points into
            // code owned by the loaded module.
            FreeLibrary(hModule); hModule = IntPtr.Zero;

            // hr must be exactly 0 (S_OK) for true; any other code, including positive success
            // codes such as S_FALSE (1), yields false.
            return hr == 0;
        }
    }
}
