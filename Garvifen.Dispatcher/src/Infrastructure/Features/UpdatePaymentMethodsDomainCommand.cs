using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.Dispatcher.Domain.Features;
using Interfaces.ClientService;
using Interfaces.DB;

namespace Garvifen.Dispatcher.Infrastructure.Features
{
    /// <summary>
    /// Replaces the stored payment method types with the server's and reloads the mapping the
    /// payments read them from.
    /// </summary>
    public class UpdatePaymentMethodsDomainCommand : IUpdatePaymentMethodsDomainCommand
    {
        private readonly IDBPaymentMethodManager _db;
        private readonly IPaymentMethodTypeManager _typeManager;

        public UpdatePaymentMethodsDomainCommand(IDBPaymentMethodManager db, IPaymentMethodTypeManager typeManager)
        {
            _db = db;
            _typeManager = typeManager;
        }

        public int Execute(GetPaymentMethodsResponse response)
        {
            var count = _db.UpdatePaymentMethodTypes(response?.PaymentMethodTypes);
            _typeManager.RefreshMappingData();
            return count;
        }
    }
}
