using System.Collections.Generic;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.DB
{
    public interface IDBPaymentManager
    {
        /// <summary>
        /// Same signature as in IDBPaymentContext, so one implementation can satisfy both
        /// interfaces.
        /// </summary>
        IList<Payment> GetChildPayments(long parentPayId, bool withMainPayment = false);
    }
}
