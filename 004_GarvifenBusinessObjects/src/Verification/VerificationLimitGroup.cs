using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Verification
{
    /// <summary>
    /// Общий лимит верификации для группы платежей корзины (по их PayId).
    /// </summary>
    public class VerificationLimitGroup
    {
        public decimal MaxPaySum { get; set; }

        public List<long> PaymentsLimitGroup { get; set; }
    }
}
