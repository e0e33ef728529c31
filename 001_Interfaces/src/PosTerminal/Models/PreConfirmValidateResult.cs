/*
 * Pairs a validation outcome flag with a decimal amount.
 */
namespace Interfaces.PosTerminal.Models
{
    public class PreConfirmValidateResult
    {
        public bool Result { get; set; }
        public decimal Amount { get; set; }
    }
}
