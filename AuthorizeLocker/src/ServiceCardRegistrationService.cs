using System;
using System.Linq;
using Garvifen.BusinessObjects.User;
using Interfaces;
using Interfaces.DB;
using Interfaces.Modules;
using log4net;
using Utilities;

namespace AuthorizeLocker
{
    /// <summary>
    /// Registers a service engineer's bank card for service-menu login and sends the registrations to the server,
    /// which approves them for the other terminals.
    /// </summary>
    public class ServiceCardRegistrationService
    {
        /// <summary>
        /// Cards kept per engineer; older ones are dropped when a new one is registered.
        /// </summary>
        public const int MaxCardsPerUser = 3;

        private static readonly ILog Log = LogManager.GetLogger("ServiceCardRegistrationService");
        private readonly IServiceCardSettings _settings;
        private readonly IDBServiceCardManager _cards;

        public ServiceCardRegistrationService(IServiceCardSettings settings, IDBServiceCardManager cards)
        {
            _settings = settings;
            _cards = cards;
        }

        public bool IsEnabled => !_settings.CardLoginDisabled;

        /// <summary>
        /// A PIN is 4 to 8 digits.
        /// </summary>
        public static bool IsValidPin(string pin)
        {
            return pin != null && pin.Length >= 4 && pin.Length <= 8 && pin.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// False for a wallet token where the settings allow only plastic cards.
        /// </summary>
        public bool IsAllowed(CardData card)
        {
            return card != null && (!card.IsToken || _settings.AllowTokens);
        }

        public ServiceCardRegisterResult Register(CardData card, string pin, int userId)
        {
            if (!IsEnabled)
                return ServiceCardRegisterResult.Disabled;
            if (!IsAllowed(card))
                return ServiceCardRegisterResult.Tokenized;
            if (!IsValidPin(pin) || userId <= 0)
                return ServiceCardRegisterResult.Failed;

            var cardHash = ServiceCardCrypto.CardHash(card, _cards.GetServiceCardPepper());
            if (cardHash == null)
                return ServiceCardRegisterResult.NotConfigured;

            var salt = ServiceCardCrypto.NewSalt();
            _cards.SavePendingServiceCard(new ServiceCardRecord
            {
                CardHash = cardHash,
                PinSalt = salt,
                PinHash = ServiceCardCrypto.PinHash(pin, salt),
                UserId = userId,
                RegisteredAt = DateTime.UtcNow,
                RegistrationId = Guid.NewGuid().ToString("N"),
                IsToken = card.IsToken
            });
            _cards.TrimServiceCardsOfUser(userId, cardHash, MaxCardsPerUser - 1);
            Log.Info("Зареєстровано картку входу " + ServiceCardCrypto.Fingerprint(cardHash) + " (користувач " + userId + ")");
            return ServiceCardRegisterResult.Registered;
        }

        /// <summary>
        /// Sends the registrations not sent yet, oldest first; one that fails stays queued and stops the pass.
        /// </summary>
        public void SendPending()
        {
            var pending = _cards.GetServiceCardsToSend();
            if (pending == null || pending.Count == 0)
                return;

            var service = DependencyManager.Resolve<IConnectionManager>().ServiceCardService;
            foreach (var card in pending)
            {
                service.SendServiceCardRegistration(new ServiceCardRegistration
                {
                    RegistrationId = card.RegistrationId,
                    CardHash = card.CardHash,
                    PinHash = card.PinHash,
                    PinSalt = card.PinSalt,
                    UserId = card.UserId,
                    RegisteredAt = card.RegisteredAt,
                    IsToken = card.IsToken
                });
                _cards.MarkServiceCardSent(card.CardHash, card.RegistrationId);
                Log.Info("Реєстрацію картки " + ServiceCardCrypto.Fingerprint(card.CardHash) + " відправлено на сервер");
            }
        }
    }
}
