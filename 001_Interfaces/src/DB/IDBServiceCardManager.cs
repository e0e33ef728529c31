using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.User;

namespace Interfaces.DB
{
    public interface IDBServiceCardManager
    {
        User GetServiceCardUser(int userId);

        ServiceCardRecord FindServiceCard(string cardHash);

        void SavePendingServiceCard(ServiceCardRecord card);

        void ReplaceServiceCards(IList<ServiceCardRecord> cards);

        void UpsertApprovedServiceCard(ServiceCardRecord card);

        /// <summary>
        /// The cut-off is named as UTC, so pass a UTC time, not local time.
        /// </summary>
        void DeleteExpiredPendingServiceCards(DateTime registeredBeforeUtc);

        IList<string> GetApprovedServiceCardRegistrationIds();

        void TrimServiceCardsOfUser(int userId, string exceptCardHash, int keepCount);

        string GetServiceCardPepper();

        /// <summary>
        /// The pepper is passed as a Base64 string, and the call returns a bool.
        /// </summary>
        bool SetServiceCardPepper(string pepperBase64);

        IList<ServiceCardRecord> GetServiceCardsToSend();

        void MarkServiceCardSent(string cardHash, string registrationId);
    }
}
