namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// A product in a dispenser cell and how many are left (DISPENSER_PRODUCTS row).
    /// </summary>
    public class DispenserProduct
    {
        public DispenserProduct(int id, int value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; set; }

        public int Value { get; set; }
    }
}
