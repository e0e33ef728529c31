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
        MAX = 5,

        /// <summary>
        /// Other names for the currencies above, with the same values.
        /// </summary>
        Undefined = UNK,
        CURRENCY_UNDEFINED = UNK,
        Uah = UAH,
        Ukrainian = UAH,
        CURRENCY_UAH = UAH,
        RUB = RUR,
        Russian = RUR,
        CURRENCY_RUR = RUR,
        USA = USD,
        CURRENCY_USD = USD,
        Euro = EUR,
        CURRENCY_EUR = EUR,

        /// <summary>
        /// Used in bill look-ups to match a bill of any currency.
        /// </summary>
        ALL_CURRENCY = UNK
    };
}
