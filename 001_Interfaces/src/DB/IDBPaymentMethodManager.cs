using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

namespace Interfaces.DB
{
    /// <summary>
    /// Stored payment method types and the POS payment method id.
    /// </summary>
    public interface IDBPaymentMethodManager
    {
        int UpdatePaymentMethodTypes(IList<PaymentMethodType> paymentMethodTypes);

        IList<PaymentMethodType> GetPaymentMethodTypes();

        void UpdatePosPaymentMethodId(int posPaymentMethodId);
    }
}
