/*
 * Service card registration, listing by version string, lookup by card hash returning a list of
 * matches, and fetching a pepper string.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.User;

namespace Interfaces.Network.Clients
{
    public interface IServiceCardService
    {
        void SendServiceCardRegistration(ServiceCardRegistration registration);

        ServiceCardListResponse GetServiceCards(string version);

        List<ServiceCardInfo> LookupServiceCard(string cardHash);

        string GetServiceCardPepper();
    }
}
