/*
 * Adds communal-service data to the read-only payment view: service icon, remainder flag, personal
 * account number, service name and fixed-price flag, all settable.
 */
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Garvifen.BusinessObjects
{
    public interface IComunalClientServiceConvertible : IClientServiceConvertible
    {
        ServiceTypeIcon ServiceType { get; set; }

        bool IsRest { get; set; }

        string PersonalAccountNumber { get; set; }

        string ServiceName { get; set; }

        bool IsFixedPrice { get; set; }
    }
}
