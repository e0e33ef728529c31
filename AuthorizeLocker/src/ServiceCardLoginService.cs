using Interfaces;
using Interfaces.DB;

namespace AuthorizeLocker
{
    /// <summary>
    /// Service-menu log-in with a registered bank card (and its PIN where the settings ask for one).
    /// </summary>
    public class ServiceCardLoginService
    {
        private readonly IServiceCardSettings _settings;
        private readonly IDBServiceCardManager _cards;

        public ServiceCardLoginService(IServiceCardSettings settings, IDBServiceCardManager cards)
        {
            _settings = settings;
            _cards = cards;
        }

        public bool RequirePin => _settings.RequirePin;

        /// <summary>
        /// An approved card is recognized anywhere; one registered here and not approved yet only on this terminal.
        /// </summary>
        public ServiceCardCheck Check(CardData card)
        {
            if (_settings.CardLoginDisabled)
                return new ServiceCardCheck(ServiceCardCheckResult.Disabled);
            if (card == null || string.IsNullOrEmpty(card.Number))
                return new ServiceCardCheck(ServiceCardCheckResult.NotInserted);
            if (card.IsToken && !_settings.AllowTokens)
                return new ServiceCardCheck(ServiceCardCheckResult.MobilePayWallet);

            var cardHash = ServiceCardCrypto.CardHash(card, _cards.GetServiceCardPepper());
            if (cardHash == null)
                return new ServiceCardCheck(ServiceCardCheckResult.NotReady);

            var record = _cards.FindServiceCard(cardHash);
            if (record == null)
                return new ServiceCardCheck(ServiceCardCheckResult.NotFound, cardHash);
            return record.IsActive || record.RegistrationId != null
                ? new ServiceCardCheck(ServiceCardCheckResult.Recognized, cardHash, record)
                : new ServiceCardCheck(ServiceCardCheckResult.NotActive, cardHash, record);
        }

        public bool VerifyPin(ServiceCardRecord card, string pin)
        {
            return card != null && ServiceCardCrypto.VerifyPin(pin, card.PinSalt, card.PinHash);
        }

        /// <summary>
        /// The tail of the sign-in event text, as for a password ("; вход: пароль").
        /// </summary>
        public static string BuildEventDetails(ServiceCardCheck check, bool hasPin)
        {
            return "; вход: картка " + ServiceCardCrypto.Fingerprint(check.CardHash) + (hasPin ? " + пінкод" : string.Empty);
        }
    }
}
