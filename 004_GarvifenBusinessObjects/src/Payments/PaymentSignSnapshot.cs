namespace Garvifen.BusinessObjects.Payments
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Поля платежа, которые подписывает терминал; ToString дает строку, по которой считается подпись.
    /// </summary>
    public class PaymentSignSnapshot
    {
        /// <summary>
        /// Copies the values once, so later edits to the payment do not show here. A null payment
        /// throws, and a null KioskId becomes 0.
        /// </summary>
        public PaymentSignSnapshot(Payment payment)
        {
            PayID = payment.PayID;
            ServiceID = payment.ServiceID;
            Properties = payment.Properties;
            CashAmount = payment.CashAmount;
            PayAmount = payment.PayAmount;
            CommAmount = payment.CommAmount;
            TimeOpened = payment.TimeOpened;
            KioskId = payment.KioskId ?? 0;
        }

        public long PayID { get; set; }

        public int ServiceID { get; set; }

        public string Properties { get; set; }

        public decimal CashAmount { get; set; }

        public decimal PayAmount { get; set; }

        public decimal CommAmount { get; set; }

        public DateTime? TimeOpened { get; set; }

        public int KioskId { get; set; }

        public override string ToString()
        {
            // Invariant culture keeps dot decimals on any locale. For example, KioskId 7, PayID
            // 123, ServiceID 45 and amounts 100, 98.5, 1.5 give "7;123;45;100.00;98.50;1.50;"
            // followed by the time and Properties. A null TimeOpened or Properties becomes an
            // empty field, and the time carries no zone.
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3:0.00};{4:0.00};{5:0.00};{6:yyyy-MM-dd HH:mm:ss};{7}",
                                 KioskId, PayID, ServiceID, CashAmount, PayAmount, CommAmount, TimeOpened, Properties);
        }
    }
}
