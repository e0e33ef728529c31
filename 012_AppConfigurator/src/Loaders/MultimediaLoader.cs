/*
 * Post-start task that, when the kiosk property for the NBU QR payment button allows it, asks the
 * remote controller to download verification multimedia. Run hands the work to a background
 * thread; the property check and the download both happen there, and any exception is logged
 * instead of escaping. The kiosk data source is resolved lazily on first use and the flag is read
 * once and cached for the process.
 */
using System;
using System.Threading;
using Interfaces;
using log4net;
using Utilities;
using Interfaces.AfterStartTasks;
using Interfaces.DB;
using Interfaces.DB.Enums;

namespace AppConfigurator.Loaders
{
	class MultimediaLoader : IAfterStartTask
	{
		protected static ILog Logger = LogManager.GetLogger("MultimediaLoader");

	    private IDBKioskData _dbKioskData = null;

	    protected IDBKioskData DBKioskData
	    {
	        get
	        {
                return _dbKioskData ?? (_dbKioskData = DependencyManager.Resolve<IDBKioskData>());
	        }
	    }

	    /// <summary>
	    /// Static, so the first read by any instance fixes the value for all later instances as
	    /// well.
	    /// </summary>
	    private static bool? _isNbuQrPaymentMethodButtonEnabled = null;

        public bool IsNbuQrPaymentMethodButtonEnabled
        {
            get
            {
                if (_isNbuQrPaymentMethodButtonEnabled != null) return _isNbuQrPaymentMethodButtonEnabled.Value;

                var value = DBKioskData.GetKioskProperty(KioskPropertyKeys.NbuQrPaymentMethodButtonEnabled);
                // Only the exact value "0" disables the button; null, empty, "1" or any other text
                // all yield true.
                _isNbuQrPaymentMethodButtonEnabled = !(!string.IsNullOrEmpty(value) && value == "0");

                return _isNbuQrPaymentMethodButtonEnabled.Value;
            }
        }

        /// <summary>
        /// Іниціалізація завантаження файлів
        /// </summary>
        protected void InternalLoad()
        {
            Utilities.Run.OnBackgroundThread(
                () =>
                {
                    try
                    {
                        if (!IsNbuQrPaymentMethodButtonEnabled)
                        {
                            return;
                        }

                        DependencyManager.Resolve<IRemoteController>().DownloadVerificationMultimedia();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }, 2, ThreadPriority.Normal);

        }



        /// <summary>
        /// Запуск загрузки файлов
        /// </summary>
        public void Run()
        {
            InternalLoad();
        }



        public void Stop()
        {
        }
    }
}
