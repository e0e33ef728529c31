using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Interfaces.ClientService;
using Interfaces.DB;

namespace ClientServices
{
    /// <summary>
    /// The payment method types the server sent, kept in the database and read from there on the
    /// first question and after every RefreshMappingData.
    /// </summary>
    internal class PaymentMethodTypeManager : IPaymentMethodTypeProvider, IPaymentMethodTypeManager
    {
        private readonly IDBPaymentMethodManager _db;
        private readonly object _locker = new object();
        private Dictionary<int, PaymentMethodType> _mapping;

        public PaymentMethodTypeManager(IDBPaymentMethodManager db)
        {
            _db = db;
        }

        /// <summary>
        /// Null for a payment method the server sent no type for.
        /// </summary>
        public PaymentMethodType GetPaymentMethodType(int payMethodId)
        {
            lock (_locker)
            {
                if (_mapping == null)
                    RefreshMappingData();
                return _mapping.TryGetValue(payMethodId, out var type) ? type : null;
            }
        }

        public void RefreshMappingData()
        {
            var types = _db.GetPaymentMethodTypes() ?? new List<PaymentMethodType>();
            lock (_locker)
                _mapping = types.GroupBy(t => t.PayMethodId).ToDictionary(g => g.Key, g => g.First());
        }
    }
}
