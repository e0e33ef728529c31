namespace Garvifen.BusinessObjects.CommunalProperties
{
    /// <summary>
    /// Строка сведений о плательщике коммунального счета: значение и значок; Uid - номер перевода подписи.
    /// (Не путать с KioskApi.Contracts.Responses.PaymentTemplate.PayerInfo - ФИО плательщика из шаблона.)
    /// </summary>
    public class PayerInfo
    {
        public string Uid { get; set; }

        public bool HasUid => !string.IsNullOrEmpty(Uid);

        public string Value { get; set; }

        public PayerInfoIcon Icon { get; set; }
    }
}
