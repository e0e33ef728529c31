using System;
using Microsoft.Win32;

namespace Utilities
{
    public static class Win32Helper
    {
        /// <summary>The Windows product id from the registry; empty where there is none.</summary>
        public static string WindowsProductKey
        {
            get
            {
                try
                {
                    // A missing key, a non-string value or any registry error gives an empty
                    // string, never null.
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                        return key?.GetValue("ProductId") as string ?? string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
