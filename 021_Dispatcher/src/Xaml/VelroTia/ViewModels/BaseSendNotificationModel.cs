/*
 * Shared view model for pages that send a payment notification to an entered recipient, by e-mail
 * or phone. Content holds the recipient, while IsComplete and ForceComplete gate the Next command.
 * Next builds a PaymentNotification, runs SendPaymentNotification and reports the outcome from
 * PaymentCommands.Result. A count of successful sends decides when the page counts as sent, which
 * disables Next and turns Back into a return to the services page.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using log4net;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.VelroTia.ViewModels
{
    /// <summary>
    /// Базовая модель выбора уведомления
    /// </summary>
    public abstract class BaseSendNotificationModel : PageVM
    {
        #region Свойства

        /// <summary>
        /// Клманда "На главную"
        /// </summary>
        public ICommand BackCommand { get; }

        /// <summary>
        /// Команда "Далее"
        /// </summary>
        public ICommand NextCommand { get; }

        /// <summary>
        /// Контент уведомления (телефон или email)
        /// </summary>
        public string Content
        {
            get => _content;

            set
            {
                if (_content == value)
                {
                    return;
                }
                _content = value;
                NotifyPropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// Контент заполнен
        /// </summary>
        public bool IsComplete
        {
            get => _isComplete;

            set
            {
                if (_isComplete == value)
                {
                    return;
                }
                _isComplete = value;
                NotifyPropertyChanged(nameof(IsComplete));
            }
        }
        /// <summary>
        /// Форсировать наличие контента
        /// </summary>
        public bool ForceComplete { get; set; }

        #endregion

        #region Дополнительные свойства

        /// <summary>
        /// Данные сессии
        /// </summary>
        protected PersonalAreaSession PersonalAreaSession { get; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="payId">Id платежа</param>
        /// <param name="notificationType">Тип уведомления</param>
        /// <param name="contentType">Вид контента</param>
        /// <param name="batchId">ID пачки</param>
        protected BaseSendNotificationModel(long? payId, NotificationType notificationType, NotificationContentType contentType, long? batchId = null)
        {
            // payId is required; a null value throws ArgumentException carrying the parameter name
            // as its message.
            if (!payId.HasValue)
            {
                throw new ArgumentException(nameof(payId));
            }

            _paymentId = payId.Value;
            _notificationType = notificationType;
            _contentType = contentType;
            _batchId = batchId;

            BackCommand = new RelayCommand(ExecuteBack);
            // The session is resolved once here; the e-mail and phone subclasses read its Client
            // in Initialize to prefill Content.
            PersonalAreaSession = DependencyManager.Resolve<PersonalAreaSession>();
            NextCommand = new RelayCommand(ExecuteNext, CanExecuteNext);
        }

        #endregion

        #region Методы

        private void ExecuteBack(object obj)
        {
            // Back only closes the dialog window until _isSent is set; after that it loads the
            // services page instead.
            if (_isSent)
            {
                UIDispatcher.LoadServicesPage();
            }
            else
            {
                WindowCommands.CloseDialogWindow.Execute(obj);
            }
        }

        /// <summary>
        /// Проверка возможности выполнить действие
        /// </summary>
        /// <param name="o">Параметр</param>
        private bool CanExecuteNext(object o)
        {
            // ForceComplete overrides both checks. Example: IsComplete true and not yet sent gives
            // true; once sent, only ForceComplete enables it.
            return (IsComplete && !_isSent) || ForceComplete;
        }


        /// <summary>
        /// Отправка уведомления о платеже
        /// </summary>
        /// <param name="o">Параметр</param>
        private void ExecuteNext(object o)
        {
            if (PaymentCommands.Result.HasValue)
            {
                UIDispatcher.LoadServicesPage();
            }

            // Recipient is the current Content as typed or prefilled; no format check is done
            // here.
            var notification = new PaymentNotification
            {
                PayId = _paymentId,
                NotifyBy = _notificationType,
                ContentType = _contentType,
                Recipient = Content,
                BathchId = _batchId
            };
            PaymentCommands.SendPaymentNotification.Execute(notification);

            // Only an explicit true counts as success; false or null shows the failure message.
            if (PaymentCommands.Result == true)
            {
                // The text id is chosen by notification type, e-mail versus any other type.
                UIDispatcher.ShowTextMessageBox(_notificationType == NotificationType.Email ? 1818 : 2074, 10);
                _counter += 1;

                // The counter grows only on success, so the sixth successful send (counter 6 > 5)
                // marks the page sent; failures never do.
                if (_counter > 5)
                {
                    _isSent = true;
                }
            }
            else
            {
                UIDispatcher.ShowTextMessageBox(1819, 10);
            }
        }

        #endregion

        #region Приватные поля
        /// <summary>
        /// Контент уведомления
        /// </summary>
        private string _content;
        private bool _isComplete;
        /// <summary>
        /// Set once after enough successful sends and never reset in this class.
        /// </summary>
        private bool _isSent;

        /// <summary>
        /// Счетчик попыток
        /// </summary>
        private int _counter = 0;
        /// <summary>
        /// Captured at construction and copied into every notification this model sends.
        /// </summary>
        private readonly long _paymentId;
        private readonly long? _batchId;
        private readonly NotificationType _notificationType;
        private readonly NotificationContentType _contentType;

        #endregion
    }
}
