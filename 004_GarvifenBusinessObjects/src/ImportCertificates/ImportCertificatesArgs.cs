/*
 * Options for a certificate import: the zip URL, whether to download again, whether to import into
 * the local machine, and passwords.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.ImportCertificates
{
    public class ImportCertificatesArgs
    {
        /// <summary>
        /// Defaults to true, so a new instance asks for a download unless the caller clears it.
        /// </summary>
        public bool ForceDownload { get; set; } = true;

        public string CertificatesZipUrl { get; set; }

        public bool ImportAsLocalMachine { get; set; }

        /// <summary>
        /// Пароли от сертификатов
        /// </summary>
        public Dictionary<string, string> CertPasswords { get; set; }
    }
}
