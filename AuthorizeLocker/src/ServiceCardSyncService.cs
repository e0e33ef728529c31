using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Garvifen.BusinessObjects.User;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.Network.Clients;
using log4net;
using Utilities;

namespace AuthorizeLocker
{
    /// <summary>
    /// Keeps the terminal's service cards in step with the server: the pepper that card hashes are keyed with, the
    /// approved cards, and single cards looked up by hash.
    /// </summary>
    public class ServiceCardSyncService
    {
        /// <summary>
        /// Sent registrations that the server has not approved in this time are dropped.
        /// </summary>
        public static readonly TimeSpan PendingLifetime = TimeSpan.FromDays(30);

        private static readonly ILog Log = LogManager.GetLogger("ServiceCardSyncService");
        private readonly IDBServiceCardManager _cards;

        public ServiceCardSyncService(IDBServiceCardManager cards)
        {
            _cards = cards;
        }

        private static IServiceCardService Server => DependencyManager.Resolve<IConnectionManager>().ServiceCardService;

        public void RefreshPepper()
        {
            try
            {
                var pepper = Server.GetServiceCardPepper();
                if (!string.IsNullOrEmpty(pepper) && pepper != _cards.GetServiceCardPepper())
                    _cards.SetServiceCardPepper(pepper);
            }
            catch (Exception ex)
            {
                Log.Warn("Не вдалося отримати ключ хешування карток входу: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the approved cards the server knows under this hash.
        /// </summary>
        public void FindOnServer(string cardHash)
        {
            try
            {
                foreach (var card in Server.LookupServiceCard(cardHash) ?? Enumerable.Empty<ServiceCardInfo>())
                {
                    if (card.ApprovedAt.HasValue)
                        _cards.UpsertApprovedServiceCard(ToRecord(card));
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Не вдалося знайти картку входу на сервері: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the approved cards with the server's list; the version sent is a hash of the approved registrations
        /// held here, so an unchanged list comes back empty.
        /// </summary>
        public void SyncApprovedCards()
        {
            var response = Server.GetServiceCards(ApprovedVersion());
            if (response?.Cards != null)
            {
                _cards.ReplaceServiceCards(response.Cards.Where(c => c.ApprovedAt.HasValue).Select(ToRecord).ToList());
                Log.Info("Список карток входу оновлено: " + response.Cards.Count);
            }
            _cards.DeleteExpiredPendingServiceCards(DateTime.UtcNow - PendingLifetime);
        }

        private string ApprovedVersion()
        {
            var ids = _cards.GetApprovedServiceCardRegistrationIds();
            if (ids == null || ids.Count == 0)
                return null;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join(";", ids.OrderBy(x => x, StringComparer.Ordinal))));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static ServiceCardRecord ToRecord(ServiceCardInfo card)
        {
            return new ServiceCardRecord
            {
                CardHash = card.CardHash,
                PinHash = card.PinHash,
                PinSalt = card.PinSalt,
                UserId = card.UserId,
                RegisteredAt = card.RegisteredAt,
                ApprovedAt = card.ApprovedAt,
                RegistrationId = card.RegistrationId,
                IsToken = card.IsToken
            };
        }
    }
}
