namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate
{
    /// <summary>
    /// Экземпляр плательщика инкассатора
    /// </summary>
    public class PayerInfo
    {
        /// <summary>
        /// ФИО плательщика
        /// </summary>
        public string Fio { get; set; }
    }

}
