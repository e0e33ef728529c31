using System.Windows;
using Dispatcher.Helpers;
using log4net;
using Utilities.Evaluation;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Asks the client whether the terminal is clean (evaluation type 2); "1" is yes, "0" no.
    /// </summary>
    public partial class TerminalIsClean
    {
        private readonly ILog _logger = LogManager.GetLogger("TerminalIsClean");

        public TerminalIsClean()
        {
            InitializeComponent();
            var config = TerminalEvaluationHelper.CurrentEvaluation?.ConfigData;
            // A fixed Ukrainian question is used when none is configured.
            Message = config?.QuestionUid != null
                ? LanguageContext.TranslateWithDefault(config.QuestionUid.Value, config.QuestionUidDefaultValue ?? string.Empty)
                : "Чи чистий термінал?";
        }

        public string Message { get; }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            _logger.Info("Клієнт відповів НІ.");
            // The answer is stored as the string "0" for no and "1" for yes.
            CompleteRate("0");
            UIDispatcher.CloseDialogWindow();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            _logger.Info("Клієнт відповів ТАК.");
            CompleteRate("1");
            UIDispatcher.CloseDialogWindow();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing without an answer stores nothing.
            _logger.Info("Клієнт відмовився відповісти на питання.");
            UIDispatcher.CloseDialogWindow();
        }
    }
}
