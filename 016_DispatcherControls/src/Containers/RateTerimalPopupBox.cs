using Utilities.Evaluation;

namespace Dispatcher.Controls.Containers
{
    /// <summary>
    /// A popup that asks the client to rate the terminal (the evaluation TerminalEvaluationHelper
    /// is asking now). CompleteRate stores the client's answer.
    /// </summary>
    public class RateTerimalPopupBox : PopupBox
    {
        /// <summary>Stores the answer (data) to the current evaluation, with the client's service.</summary>
        protected void CompleteRate(string data)
        {
            TerminalEvaluationHelper.CompleteEvaluation(data, ClientServiceContext?.LatestServiceID.ToString());
        }
    }
}
