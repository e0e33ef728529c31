/*
 * Shows a QR code linking the client to a Telegram bot that confirms the current CNS id, while a
 * countdown runs and a poller checks for confirmation in the background. The constructor builds
 * the QR text, starts the on-screen and dispatcher timers, and then creates the poller. The poller
 * is disposed either when the page unloads or when DisposePollerAndWaitPoll is called. The bot URL
 * template and the timeout are read from kiosk properties once and kept in static fields, so every
 * later instance reuses them.
 */
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Interfaces.DB.Enums;
using log4net;
using Garvifen.BusinessObjects.Push;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopUpConfirm
{
    /// <summary>
    /// Логика взаимодействия для TelegramPopUpQr.xaml
    /// </summary>
    public partial class TelegramPopUpQr : ClientIdentificationEnterPage
    {
        /// <summary>
        /// Поулер
        /// </summary>
        protected IBasePushPooller Poller;

        private static string _telegramBotCnsConfirmQrUrl;
        /// <summary>
        /// ссылка на бот телеграмма, для подтверждения по ивенту
        /// </summary>
        public string TelegramBotCnsConfirmQrUrl
        {
            get
            {
                // Once filled, the static value is shared by all instances, so a later change to
                // the kiosk property is not picked up.
                if (!string.IsNullOrEmpty(_telegramBotCnsConfirmQrUrl))
                {
                    return _telegramBotCnsConfirmQrUrl;
                }

                _telegramBotCnsConfirmQrUrl = KioskData.GetKioskProperty(KioskPropertyKeys.TelegramBotCnsConfirmQrUrl);
                if (string.IsNullOrEmpty(_telegramBotCnsConfirmQrUrl))
                {
                    // This built-in template is used when the kiosk property is missing or empty.
                    // Its {0} placeholder receives the CNS id in MakeQR.
                    _telegramBotCnsConfirmQrUrl = "https://t.me/City24Ua_bot?start=cnsId={0}";
                }

                return _telegramBotCnsConfirmQrUrl;
            }
        }

        private static int? _telegramPopUpQrTimeout;
        /// <summary>
        /// время на сканирование Qr
        /// </summary>
        public int TelegramPopUpQrTimeout
        {
            get
            {
                if (_telegramPopUpQrTimeout.HasValue)
                {
                    return _telegramPopUpQrTimeout.Value;
                }

                // The value is parsed with 70 as the GetValueOrDefault fallback. The result,
                // including the fallback, is cached statically.
                _telegramPopUpQrTimeout = KioskData.GetKioskProperty(KioskPropertyKeys.TelegramPopUpQrTimeout).GetValueOrDefault<int>(70);
                return _telegramPopUpQrTimeout.Value;
            }
        }

        /// <summary>
        /// CnsClientIentificationPollingInterval
        /// </summary>
        public int ClientIentificationPollingInterval => KioskData.GetKioskProperty(KioskPropertyKeys.CnsClientIentificationPollingInterval).GetValueOrDefault<int>(5);

        /// <summary>
        /// Close
        /// </summary>
        public ICommand Close { get; set; }

        private string _qr;

        /// <summary>
        /// Qr код
        /// </summary>
        public string Qr
        {
            get => _qr;
            set
            {
                _qr = value;
                NotifyPropertyChanged(nameof(Qr));
            }
        }

        /// <summary>
        /// конструктор
        /// </summary>
        public TelegramPopUpQr()
        {
            InitializeComponent();
            MakeQR();
            StartTimer();

            Unloaded += TelegramPopUpQr_Unloaded;

            // The poller is created after the timers start. The Unloaded handler subscribed above
            // disposes it through a null check.
            Poller = new Dispatcher.Xaml.PhoneNumberVerification.Pollers.TelegamQrPoller(ClientIentificationPollingInterval, ModuleContext.ConnectionManager.PollerServices);

        }

        /// <summary>
        /// Событие выгрузки
        /// </summary>
        private void TelegramPopUpQr_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= TelegramPopUpQr_Unloaded;
            Poller?.Dispose();
        }

        /// <summary>
        /// Сгенерить qr
        /// </summary>
        private void MakeQR()
        {
            // A value stored under this variable key takes priority. Only when it yields null is
            // the template formatted with the client's CNS id.
            Qr = Variables.Variables.PopValueFor<string>("telegram_qr_cns_confirm")
                 ?? string.Format(TelegramBotCnsConfirmQrUrl, ClientServiceManager.ClientCnsId);
            QrCode.Text = Qr;
        }

        /// <summary>
        /// Старт таймера
        /// </summary>
        private void StartTimer()
        {
            TimerControl.Timeout = TelegramPopUpQrTimeout;
            TimerControl.StartTimer(true);
            // With the default of 70, the on-screen countdown is 70, the message box timer is 80
            // and the screen timer is 140, so both dispatcher timers outlast the visible
            // countdown.
            UIDispatcher.StartMessageBoxTimer(TelegramPopUpQrTimeout + 10);
            UIDispatcher.StartTimer(TelegramPopUpQrTimeout * 2);
        }

        /// <summary>
        /// Таймаут, вызывает крестик
        /// </summary>
        public override void TimerTimeout()
        {
            UIDispatcher.CloseDialogWindow();
        }

        /// <summary>
        /// Останавливает пулер и ожидает выполнения запроса.
        /// </summary>
        public void DisposePollerAndWaitPoll()
        {
            // Disposing first stops new polls. The wait then gives a request already in progress
            // time to finish, using 20000 as the WaitPollProcessEvent argument.
            Poller?.Dispose();
            Poller?.WaitPollProcessEvent(20000);
        }
    }
}
