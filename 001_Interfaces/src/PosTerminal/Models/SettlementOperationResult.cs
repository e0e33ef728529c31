/*
 * The chosen constructor sets the outcome: no argument means success, and an error message means
 * failure. Neither constructor sets Data.
 */
namespace Interfaces.PosTerminal.Models
{
    public class SettlementOperationResult : OperationResult<SettlementInfo>
    {
        public SettlementOperationResult()
        {
            Result = true;
        }

        public SettlementOperationResult(string errorMessage)
        {
            Result = false;
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
