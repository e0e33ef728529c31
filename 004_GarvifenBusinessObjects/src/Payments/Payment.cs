namespace Garvifen.BusinessObjects.Payments
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Платеж: запись таблицы PAYMENTS терминала и платеж в ответах сервера.
    /// </summary>
    [Serializable]
    public class Payment
    {
        /// <summary>
        /// Bills and Params start empty so a new payment can be filled without null checks;
        /// assignment or deserialization may still set them to null.
        /// </summary>
        public Payment()
        {
            Bills = new List<BillsInfo>();
            Params = new List<PaymentParam>();
        }

        /// <summary>
        /// PayID, ServiceID, Properties, the three amounts, TimeOpened and KioskId are the signed
        /// fields (see PaymentSignSnapshot), so changing any of them after signing no longer
        /// matches Sign.
        /// </summary>
        public long PayID { get; set; }

        /// <summary>
        /// Идентификатор платежа под именем, которым его читают страницы; то же, что PayID.
        /// </summary>
        public long Id
        {
            get { return PayID; }
            set { PayID = value; }
        }

        public long? ParentPayID { get; set; }

        public int PayMethodID { get; set; }

        public int? PayMethodTypeId { get; set; }

        public int ServiceID { get; set; }

        public string ServiceNane { get; set; }

        /// <summary>
        /// Реквизиты платежа в виде строки параметров.
        /// </summary>
        public string Properties { get; set; }

        public decimal CashAmount { get; set; }

        public decimal PayAmount { get; set; }

        public decimal CommAmount { get; set; }

        public decimal? DealerCommAmount { get; set; }

        public DateTime? TimeOpened { get; set; }

        public DateTime? TimeClosed { get; set; }

        public int? StatusCodeId { get; set; }

        public string PayDesc { get; set; }

        public int? NcpId { get; set; }

        public string ExtNcpId { get; set; }

        public DateTime? ExtNcpDate { get; set; }

        public int? CommId { get; set; }

        /// <summary>
        /// A null KioskId is signed as 0.
        /// </summary>
        public int? KioskId { get; set; }

        public int? KioskIdAdd { get; set; }

        public int? PaymentSystemId { get; set; }

        /// <summary>
        /// PaymentSource (flags) and PaySource (int) are separate fields, and nothing here keeps
        /// them in step.
        /// </summary>
        public PaymentSource PaymentSource { get; set; }

        public int? PaySource { get; set; }

        public string UtmTags { get; set; }

        public long? PaymentBatchId { get; set; }

        public long? PaymentBatchDataId { get; set; }

        /// <summary>
        /// In these nullable flags, null means not set, which is distinct from false.
        /// </summary>
        public bool? IsPaidBefore { get; set; }

        public long? LastPayId { get; set; }

        public List<BillsInfo> Bills { get; set; }

        public Cassette Cassette { get; set; }

        public List<PaymentParam> Params { get; set; }

        /// <summary>
        /// Текст чека платежа.
        /// </summary>
        public string Receipt { get; set; }

        public bool? IsDuplicateReceipt { get; set; }

        /// <summary>
        /// Not nullable, so it is false until set.
        /// </summary>
        public bool ReceiptPrintingAllowed { get; set; }

        /// <summary>
        /// Подпись платежа (Base64) и серийный номер сертификата, которым он подписан.
        /// </summary>
        public string Sign { get; set; }

        public string SignCertSn { get; set; }

        public int? SignType { get; set; }

        public string FinTelNumber { get; set; }

        public string NFCCardNumber { get; set; }

        public string WelvitoCode { get; set; }

        public DateTime? WelvitoGenerateDate { get; set; }

        public DateTime? ConfirmDate { get; set; }

        public int? ConfirmMethod { get; set; }

        public string ConfirmSourcePhoneNumber { get; set; }

        public int? ConfirmSourcePhoneType { get; set; }

        public bool? NeedEnterEmail { get; set; }

        public bool? AllowEditSum { get; set; }

        public bool? AllowRefund { get; set; }

        public bool? IsFraud { get; set; }
    }
}
