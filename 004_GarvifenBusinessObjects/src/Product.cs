namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Товар заказа.
    /// </summary>
    public class Product
    {
        public int ServiceId { get; set; }

        public string Name { get; set; }

        public decimal? Quantity { get; set; }

        public decimal? Cost { get; set; }

        /// <summary>
        /// Заказ из таких товаров проводится без подтверждения клиента.
        /// </summary>
        public bool AutoProceed { get; set; }
    }
}
