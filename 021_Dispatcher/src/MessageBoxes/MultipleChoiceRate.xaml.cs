using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Helpers;
using log4net;
using Utilities.Evaluation;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Asks the current evaluation's question with its answers (sub type 2); the chosen answer's
    /// Value (its position from 1 when it has none) is stored.
    /// </summary>
    public partial class MultipleChoiceRate
    {
        private readonly ILog _logger = LogManager.GetLogger("MultipleChoiceRate");

        public MultipleChoiceRate()
        {
            InitializeComponent();
            var config = TerminalEvaluationHelper.CurrentEvaluation?.ConfigData;
            // Without a question the box closes itself from the constructor, and Message and
            // Answers stay null.
            if (config?.QuestionUid == null)
            {
                _logger.Info("Неможливо відобразити вікно, недостатньо інформації.");
                UIDispatcher.CloseDialogWindow();
                return;
            }
            // An empty text is the fallback when the question has no default value.
            Message = LanguageContext.TranslateWithDefault(config.QuestionUid.Value, config.QuestionUidDefaultValue ?? string.Empty);
            // Key: the value stored for the answer; Value: its text.
            Answers = config.Answers.Select((answer, index) => new KeyValuePair<string, string>(
                answer.GetString("Value") ?? (index + 1).ToString(),
                answer.GetInt("Uid") is int uid
                    ? LanguageContext.TranslateWithDefault(uid, answer.GetString("DefaultValue") ?? string.Empty)
                    : answer.GetString("DefaultValue"))).ToList();
            _logger.Info($"Відображення вікна з питанням \"{Message}\".");
        }

        public string Message { get; }

        /// <summary>
        /// Each key is the value stored for the answer. The text is what the button shows.
        /// </summary>
        public List<KeyValuePair<string, string>> Answers { get; }

        private void Answer_Click(object sender, RoutedEventArgs e)
        {
            // Tag must hold the answer's key as a string; any other type makes the cast throw.
            var answer = (string)((FrameworkElement)sender).Tag;
            _logger.Info($"Клієнт обрав відповідь {answer}.");
            // The answer is stored before the dialog closes.
            CompleteRate(answer);
            UIDispatcher.CloseDialogWindow();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Refusing stores no answer.
            _logger.Info("Клієнт відмовився відповісти на питання.");
            UIDispatcher.CloseDialogWindow();
        }
    }
}
