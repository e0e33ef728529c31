namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Суммы и комиссия текущего платежа (минимальная и максимальная сумма, валюта, комиссия, итоги).
    /// Каждое свойство переносится в переменные платежа под своим именем.
    /// </summary>
    public class PaymentInfo
    {
        /// <summary>
        /// Values are fixed at construction, and private setters keep an instance unchanged
        /// afterwards. The limits and commission parts may be null, while the three totals and
        /// CommissionId are always present. CommissionId is held as decimal, as it is passed in.
        /// </summary>
        public PaymentInfo(decimal? payMin, decimal? payMax, string currency, decimal? commissionRate, decimal? commissionSum,
            decimal? commissionMin, decimal? commissionMax, decimal totalCommSum, decimal totalPaySum, decimal totalCashSum, decimal commissionId)
        {
            PayMin = payMin;
            PayMax = payMax;
            Currency = currency;
            CommissionRate = commissionRate;
            CommissionSum = commissionSum;
            CommissionMin = commissionMin;
            CommissionMax = commissionMax;
            TotalCommSum = totalCommSum;
            TotalPaySum = totalPaySum;
            TotalCashSum = totalCashSum;
            CommissionId = commissionId;
        }

        public decimal? PayMin { get; private set; }

        public decimal? PayMax { get; private set; }

        public string Currency { get; private set; }

        public decimal? CommissionRate { get; private set; }

        public decimal? CommissionSum { get; private set; }

        public decimal? CommissionMin { get; private set; }

        public decimal? CommissionMax { get; private set; }

        public decimal TotalCommSum { get; private set; }

        public decimal TotalPaySum { get; private set; }

        public decimal TotalCashSum { get; private set; }

        public decimal CommissionId { get; private set; }
    }
}
