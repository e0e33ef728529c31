namespace Garvifen.BusinessObjects.Client
{
    /// <summary>
    /// Код пакета платежей (корзины) клиента.
    /// </summary>
    public class PaymentBatchCode
    {
        public int PaymentBatchId { get; set; }
    }
}
