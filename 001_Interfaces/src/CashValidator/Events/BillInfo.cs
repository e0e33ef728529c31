using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// One entry of a validator's bill table: a denomination in a currency and how it is taken.
    /// </summary>
    public class BillInfo
    {
        public ulong UlDenomination { get; set; }

        public ValidatorCurrency ValidatorCurrency { get; set; }

        public bool BEnabled { get; set; }

        public bool BEscrow { get; set; }

        public bool BHighSecurity { get; set; }

        public bool BFake { get; set; }
    }
}
