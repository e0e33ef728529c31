using Garvifen.BusinessObjects.Verification;
using System.Collections.Generic;

namespace Interfaces.ClientService
{
    /// <summary>
    /// Both collections are null until assigned. TotalPayMax is decimal, to match money amounts.
    /// </summary>
    public class VerificationInfo
    {
        /// <summary>
        /// Типы проверок
        /// => id, tip
        /// </summary>
        public ICollection<VerificationMethod> VerificationMethods { get; set; }

        /// <summary>
        /// Лимиты клиента для верификации по группам категорий услуг
        /// </summary>
        public ICollection<ClientServiceVerificationLimitGroup> CategoriesLimits { get; set; }

        public string ClientName { get; set; }

        public decimal TotalPayMax { get; set; }

        public long VerificationId { get; set; }
    }
}
