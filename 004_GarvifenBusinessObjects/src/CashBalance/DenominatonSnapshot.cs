namespace Garvifen.BusinessObjects.CashBalance
{
    /// <summary>
    /// Number of bills of one denomination in a cash balance snapshot.
    /// </summary>
    public class DenominatonSnapshot
    {
        public decimal Denomination { get; set; }

        public int Quantity { get; set; }
    }
}
