namespace Garvifen.BusinessObjects.Client
{
    /// <summary>
    /// Оплаченный пакет платежей (корзина), который можно загрузить снова по его коду.
    /// </summary>
    public class PaidPaymentBatch
    {
        public int PaymentBatchId { get; set; }
    }
}
