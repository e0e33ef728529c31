namespace Garvifen.BusinessObjects
{
    public enum BillType
    {
        /// <summary>
        /// Values are implicit: Paper is 0 (the default) and Coin is 1.
        /// </summary>
        Paper,
        Coin,

        /// <summary>
        /// Other names: a banknote (also from a serial bill validator) and a coin. Undefined is
        /// for a bill whose kind is not known.
        /// </summary>
        Banknote = Paper,
        Serial = Paper,
        Coins = Coin,
        Undefined = -1
    }
}
