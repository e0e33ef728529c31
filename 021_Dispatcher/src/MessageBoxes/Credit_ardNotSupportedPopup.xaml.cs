using System;
using System.Collections.Generic;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Interfaces.Language;
using Garvifen.BusinessObjects.Service;
using Utilities;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Попап, сообщающий клиенту, что карта не поддерживается сервисом.
    /// На попапе отображается информация про карту, а также кнопка с информацией
    /// про сервис, на который она распространяется.
    /// </summary>
    public partial class CreditСardNotSupportedPopup : PopupBox
    {
        private string cardInfo;
        private ServiceInfo _service;

        /// <summary>
        /// Обработчик закрытия попапа.
        /// </summary>
        public Action OnCloseCallback
        {
            get; set;
        }

        private readonly ILanguageContext _languageContext = DependencyManager.Resolve<ILanguageContext>();

        /// <summary>
        /// Костыль, чтобы след вьюха не появлялась по таймеру.
        /// </summary>
        public CreditСardNotSupportedPopup()
        {
            InitializeComponent();
            // Restarting the inactivity timer when the popup opens gives the customer a full
            // timeout on it.
            UIDispatcher.StartTimer();
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public CreditСardNotSupportedPopup(Action onCloseCallback) : this()
        {
            OnCloseCallback = onCloseCallback;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="cardNumber">Номер карты.</param>
        public CreditСardNotSupportedPopup(string cardNumber, Action onCloseCallback = null)
            : this(onCloseCallback)
        {
            // The card number is kept so it can be passed to the other service from
            // LoadService_Click.
            cardInfo = cardNumber;
            var service = Context.DBContext.ServiceManager.ServiceByCardNumberBIN(cardNumber);
            if (service != null)
            {
                // A BIN service that matches the current service is not offered, since switching
                // to it would reload the same service. CurrentItem must not be null here.
                Service = service.ID == ClientServiceManager.CurrentItem.Service.ID ? null : service;
            }
            if (Service == null)
            {
                // The hint about entering another card appears only when no other service is
                // offered and the card was not read by NFC ("nfc_used" other than "1").
                if (ClientServiceManager.CurrentItem["nfc_used"]?.ToString() != "1")
                {
                    ReadMessage.Text = _languageContext.Translate(2586.ToString(), "Ви можете ввести іншу картку");
                }
            }
        }
        #region Свойства

        /// <summary>
        /// Информация про сервис, к которому прикрепляется карта.
        /// </summary>
        public ServiceInfo Service
        {
            get
            {
                return _service;
            }
            set
            {
                _service = value;
                this.NotifyPropertyChanged("Service");
            }
        }
        #endregion

        /// <summary>
        /// Переход на страницу с другим BIN.
        /// </summary>
        /// <param name="sender">Отправитель запроса.</param>
        /// <param name="e">Данные.</param>
        private void LoadService_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without a service the button only closes the dialog.
            if (Service != null)
            {
                Logger.Info($"Переход на страницу с другим BIN, Сервис: {_service.ID}");
                Context.ModuleContext.ClientServiceContext.RemoveInvalidServices();
                var variables = new Dictionary<string, string>
                {
                    {
                        "card_reader_value",
                        cardInfo
                    }
                };
                // The card number goes to the target page as "card_reader_value".
                UIDispatcher.LoadServicePage(_service.ID, false, true, variables, false, true);
            }
            // The dialog is closed in both cases: after the page load, or without a service.
            UIDispatcher.CloseDialogWindow();
        }

        /// <summary>
        /// Закрытие по нажатию "Закрыть"
        /// </summary>
        private void CloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The callback runs before the dialog closes.
            InvokeOnCloseCallback();
            WindowCommands.CloseDialogWindow.Execute(this);
        }

        void InvokeOnCloseCallback()
        {
            try
            {
                // Callback failures are logged, so closing still goes ahead.
                OnCloseCallback?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        /// <summary>
        /// Закрытие по нажатию "Завершить работу"
        /// </summary>
        public override void TimerTimeout()
        {
            // On timeout only the callback runs. Nothing in this method closes the dialog.
            InvokeOnCloseCallback();
        }
    }
}
