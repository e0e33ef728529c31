using Interfaces.DB;

namespace AuthorizeLocker
{
    /// <summary>
    /// What a tapped card turned out to be; Card is its stored record when there is one.
    /// </summary>
    public class ServiceCardCheck
    {
        public ServiceCardCheck(ServiceCardCheckResult result, string cardHash = null, ServiceCardRecord card = null)
        {
            Result = result;
            CardHash = cardHash;
            Card = card;
        }

        public ServiceCardCheckResult Result { get; }

        public string CardHash { get; }

        public ServiceCardRecord Card { get; }
    }
}
