using System.Collections.Generic;
using Interfaces.ClientService;

namespace Garvifen.BusinessObjects.Verification
{
    /// <summary>
    /// Лимит верификации, примененный к услугам корзины: общая максимальная сумма для их группы.
    /// </summary>
    public class ClientServiceVerificationLimitGroup
    {
        public decimal PayMaxOverride { get; set; }

        public List<IClientService> PaymentsLimitGroup { get; set; }
    }
}
