using System;

namespace Interfaces.CashValidator.Enums
{
    [Flags]
    public enum Validators
    {
        ITL = 0x01,//1
        CashCode = 0x02,//2
        CashFlow = 0x04,//4
        JCM = 0x08,//8
        Safe = 0x10,//16
        /// <summary>
        /// Being a flag, Payout combines with a device family, e.g. ITL | Payout = 0x21.
        /// </summary>
        Payout = 0x20,//32
        /// <summary>
        /// Auto is 0x3F, all six flags above OR-ed together (1+2+4+8+16+32 = 63).
        /// </summary>
        Auto = 0x3F,

        /// <summary>
        /// A device model outside the six families above.
        /// </summary>
        X2RC = 0x40,

        /// <summary>
        /// Every family: the validator is searched for among all of them.
        /// </summary>
        All = Auto,

        /// <summary>
        /// ITL Smart Payout: an ITL device that pays out.
        /// </summary>
        SMARTPAYOUT = ITL | Payout,

        /// <summary>
        /// Other names of the CashFlow family (the one with a BNF module).
        /// </summary>
        Cashflow = CashFlow,
        Provider = CashFlow,
        BV20 = CashFlow
    };
}
