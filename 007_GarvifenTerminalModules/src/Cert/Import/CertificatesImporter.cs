using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace Garvifen.Terminal.Modules.Cert.Import
{
    /// <summary>
    /// Puts the certificates shipped in the program's "Certificates" folder (*.cer, *.crt) into the
    /// current user's trusted root store, skipping those already there.
    /// </summary>
    public static class CertificatesImporter
    {
        private static readonly ILog Logger = LogManager.GetLogger("CertificatesImporter");

        public static string CertificatesFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates");

        /// <summary>
        /// Returns the number of certificates added.
        /// </summary>
        public static int ImportDefaultCertificates()
        {
            if (!Directory.Exists(CertificatesFolder))
                return 0;

            var added = 0;
            // Opens the current user's Root store for writing; the finally block closes it even
            // when a certificate file fails to load.
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                foreach (var file in Directory.GetFiles(CertificatesFolder)
                                              .Where(f => f.EndsWith(".cer", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".crt", StringComparison.OrdinalIgnoreCase)))
                {
                    // A file that cannot be parsed throws here and ends the import, and
                    // certificates added before it stay in the store.
                    var certificate = new X509Certificate2(file);
                    // Matching by thumbprint with validOnly false counts expired or untrusted
                    // copies as present, so repeated runs never add a certificate twice.
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
                        continue;

                    store.Add(certificate);
                    added++;
                    Logger.Info($"Імпортовано сертифікат {certificate.Subject}");
                }
            }
            finally
            {
                store.Close();
            }

            return added;
        }
    }
}
