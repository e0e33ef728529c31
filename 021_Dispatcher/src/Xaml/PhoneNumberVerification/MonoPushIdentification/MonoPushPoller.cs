/*
 * Binds the push poller to the Mono request and response contracts. All request building and
 * response handling come from BasePushPoller unchanged.
 */
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Interfaces.Network.Clients;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;

namespace Dispatcher.Xaml.PhoneNumberVerification.MonoPushIdentification
{
    public class MonoPushPoller : BasePushPoller<MonoPushRequest, MonoPushResponse>
    {
        public MonoPushPoller(int interval, IPollerService<MonoPushRequest, MonoPushResponse> pollerService) : base(interval, pollerService)
        {
        }
    }
}
