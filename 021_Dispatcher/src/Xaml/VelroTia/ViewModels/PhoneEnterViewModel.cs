using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.VelroTia.ViewModels
{
    /// <summary>
    /// Модель выбора уведомления
    /// </summary>
    public class PhoneEnterViewModel : BaseSendNotificationModel, Controls.IInitializableModel
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="payId">Id платежа</param>
        /// <param name="notificationType">Тип сообщения</param>
        /// <param name="contentType">Вид контента</param>
        public PhoneEnterViewModel(long? payId, NotificationType notificationType, NotificationContentType contentType = NotificationContentType.Basic)
            : base(payId, notificationType, contentType)
        {
            
        }

        #endregion

        #region Интерфейс IInitializableModel

        /// <summary>
        /// Обработка страницы для инициализации параметров
        /// </summary>
        public void Initialize()
        {
            // Prefills the mobile phone only when the session has a client. Otherwise Content
            // keeps its current value.
            if (PersonalAreaSession.Client != null)
            {
                Content = PersonalAreaSession.Client.MobilePhone;
            }
        }

        #endregion
    }
}
