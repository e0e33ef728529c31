using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Objects
{
    /// <summary>
    /// A payout or float the device could not finish: what was asked and what was handed out.
    /// </summary>
    public class IncompletePayout
    {
        public int ValueDispensed { get; set; }

        public int ValueRequested { get; set; }

        public ValidatorCurrency Currency { get; set; }
    }
}
