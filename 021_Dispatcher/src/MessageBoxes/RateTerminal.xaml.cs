using System.Windows;
using Dispatcher.Helpers;
using log4net;
using Utilities.Evaluation;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Asks the client to rate the terminal from 1 to 5 (evaluation type 1); the mark is stored.
    /// </summary>
    public partial class RateTerminal
    {
        private readonly ILog _logger = LogManager.GetLogger("RateTerminal");

        public RateTerminal()
        {
            InitializeComponent();
            var config = TerminalEvaluationHelper.CurrentEvaluation?.ConfigData;
            // A fixed Ukrainian question is used when none is configured.
            Message = config?.QuestionUid != null
                ? LanguageContext.TranslateWithDefault(config.QuestionUid.Value, config.QuestionUidDefaultValue ?? string.Empty)
                : "Оцініть, будь ласка, роботу терміналу";
        }

        public string Message { get; }

        private void Rate_Click(object sender, RoutedEventArgs e)
        {
            // Tag must hold the mark as a string, and it is stored as it is.
            var mark = (string)((FrameworkElement)sender).Tag;
            _logger.Info($"Клієнт оцінив термінал на {mark}.");
            CompleteRate(mark);
            UIDispatcher.CloseDialogWindow();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing without a mark stores nothing.
            _logger.Info("Клієнт відмовився оцінити термінал.");
            UIDispatcher.CloseDialogWindow();
        }
    }
}
