/*
 * Settlement totals for cancelled, credit and debit operations, each as a double amount and an
 * unsigned count, with a readable one-line dump.
 */
namespace Interfaces.PosTerminal.Models
{
    public class SettlementInfo
    {
        public double TotalsCancelledAmt { get; set; }

        public uint TotalsCancelledNum { get; set; }

        public double TotalsCreditAmt { get; set; }

        public uint TotalsCreditNum { get; set; }

        public double TotalsDebitAmt { get; set; }

        public uint TotalsDebitNum { get; set; }

        public override string ToString()
        {
            // Interpolation uses the current culture, so 12.5 may print as "12,5"; every pair,
            // including the last, ends with "; ".
            return
                $"TotalsCancelledAmt = {TotalsCancelledAmt}; " +
                $"TotalsCancelledNum = {TotalsCancelledNum}; " +
                $"TotalsCreditAmt = {TotalsCreditAmt}; " +
                $"TotalsCreditNum = {TotalsCreditNum}; " +
                $"TotalsDebitAmt = {TotalsDebitAmt}; " +
                $"TotalsDebitNum = {TotalsDebitNum}; ";
        }
    }
}
