namespace Garvifen.BusinessObjects.Verification
{
    /// <summary>
    /// Услуга корзины, передаваемая на верификацию клиента.
    /// </summary>
    public class UserServiceVerification
    {
        public long PayId { get; set; }

        public int ServiceId { get; set; }

        /// <summary>
        /// Null means that bound is not given.
        /// </summary>
        public decimal? CurrentPayMin { get; set; }

        public decimal? CurrentPayMax { get; set; }

        public int PaymentMethodId { get; set; }

        public string PropsStr { get; set; }
    }
}
