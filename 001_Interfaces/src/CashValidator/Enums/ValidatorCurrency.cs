namespace Interfaces.CashValidator.Enums
{
    public enum ValidatorCurrency
    {
        /// <summary>
        /// неизвестная валюта
        /// </summary>
        UNK = 0, 
        UAH = 1,
        RUR = 2, 
        USD = 3, 
        EUR = 4,
        /// <summary>
        /// MAX is one above the last currency, so it can bound a loop or size an array indexed by
        /// currency. New currencies go before it, and MAX moves up.
        /// </summary>
        MAX = 5
    };
}
