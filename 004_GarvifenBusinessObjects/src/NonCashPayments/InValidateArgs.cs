using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// A request to validate the requisites of a service.
    /// </summary>
    public class InValidateArgs
    {
        /// <summary>
        /// Leaves every property at its default, with Props and PaidServices null.
        /// </summary>
        public InValidateArgs()
        {
        }

        /// <summary>
        /// Even this constructor leaves MaxPossibleCash, DepositedAmount, ChangeBanknote and
        /// PaidServices at their defaults until assigned.
        /// </summary>
        public InValidateArgs(long kioskLockId, int serviceId, Dictionary<string, string> props, string requestType,
            string currentLanguage, int paymentMethod, long? parentPayId = null, int? timeout = null)
        {
            KioskLockId = kioskLockId;
            ServiceID = serviceId;
            Props = props;
            RequestType = requestType;
            CurrentLanguage = currentLanguage;
            PaymentMethod = paymentMethod;
            ParentPayId = parentPayId;
            Timeout = timeout;
        }

        public long KioskLockId { get; set; }

        public int PaymentMethod { get; set; }

        /// <summary>
        /// Null means there is no parent payment.
        /// </summary>
        public long? ParentPayId { get; set; }

        /// <summary>
        /// Validation timeout of the service, in seconds.
        /// </summary>
        public int? Timeout { get; set; }

        public decimal MaxPossibleCash { get; set; }

        public decimal DepositedAmount { get; set; }

        public decimal? ChangeBanknote { get; set; }

        public List<PaidService> PaidServices { get; set; }

        public int ServiceID { get; set; }

        public string RequestType { get; set; }

        public string CurrentLanguage { get; set; }

        public Dictionary<string, string> Props { get; set; }
    }
}
