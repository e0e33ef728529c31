/*
 * Loader that imports the default certificates on a background thread, so Load returns to its
 * caller without waiting for the import to finish.
 */
using System;
using System.Threading;
using Interfaces;
using log4net;
using Utilities;
using Garvifen.Terminal.Modules.Cert.Import;

namespace AppConfigurator.Loaders
{
    public class ImportCertificates : ILoader
    {
        protected static readonly ILog Log = LogManager.GetLogger("ImportCertificates");

        /// <summary>
        /// Запуск загрузки приложения
        /// </summary>
        public void Load()
        {
			Run.OnBackgroundThread(RunInternal, 2, ThreadPriority.Normal);
        }

        protected void RunInternal()
        {
            // Any failure of the import is logged and swallowed here, so it never escapes the
            // background thread started in Load.
            try
            {
                CertificatesImporter.ImportDefaultCertificates();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
