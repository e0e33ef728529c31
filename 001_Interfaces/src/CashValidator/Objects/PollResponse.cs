using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Objects
{
    /// <summary>
    /// One state reported by a poll, with the data that goes with it (a denomination, a code,
    /// event arguments...).
    /// </summary>
    public class PollResponse
    {
        public PollResponse(ValidatorState validatorState, object data = null)
        {
            ValidatorState = validatorState;
            Data = data;
        }

        public ValidatorState ValidatorState { get; set; }

        public object Data { get; private set; }
    }
}
