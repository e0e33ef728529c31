namespace Garvifen.BusinessObjects.Verification
{
    /// <summary>
    /// Услуга (платеж корзины), проверенная при верификации клиента, с ее новой максимальной суммой.
    /// </summary>
    public class VerifiedUserService
    {
        public long PayId { get; set; }

        public decimal? PayMaxOverride { get; set; }
    }
}
