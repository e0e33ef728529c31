using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.VelroTia.ViewModels
{
    /// <summary>
    /// Модель выбора уведомления
    /// </summary>
    public class EmailEnterViewModel : BaseSendNotificationModel, Controls.IInitializableModel
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="payId">Id платежа</param>
        /// <param name="notificationType">Тип уведомления</param>
        /// <param name="contentType">Вид контента</param>
		/// <param name="batchId">ID пачки</param>
        public EmailEnterViewModel(long? payId, NotificationType notificationType, NotificationContentType contentType, long? batchId = null)
            : base(payId, notificationType, contentType, batchId)
        {
            
        }

        #endregion

        #region Интерфейс IInitializableModel

        /// <summary>
        /// Обработка страницы для инициализации параметров
        /// </summary>
        public void Initialize()
        {
            // Prefills the address only when the session has a client. Otherwise Content keeps its
            // current value.
            if (PersonalAreaSession.Client != null)
            {
                Content = PersonalAreaSession.Client.Email;
            }
        }

        #endregion
    }
}
