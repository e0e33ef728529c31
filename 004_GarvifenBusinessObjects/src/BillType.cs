namespace Garvifen.BusinessObjects
{
    public enum BillType
    {
        /// <summary>
        /// Values are implicit: Paper is 0 (the default) and Coin is 1.
        /// </summary>
        Paper,
        Coin
    }
}
