/*
 * Shows a yes/no rating question and records the client's answer. The constructor builds the view
 * and then calls Init. Init reads the current evaluation from TerminalEvaluationHelper. If that
 * evaluation has valid config data, Init puts the translated question into Message. Otherwise it
 * closes the dialog at once. The Yes and No buttons pass "1" or "0" to the inherited CompleteRate
 * and then close the dialog. Close shuts the dialog without recording anything.
 */
using System.Collections.Generic;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Interfaces.Language;
using log4net;
using Utilities.Evaluation;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Логика взаимодействия для BinaryRate.xaml
    /// </summary>
    public partial class BinaryRate : RateTerimalPopupBox
    {
        #region Поля

        private string _message;
        private readonly ILog _logger = LogManager.GetLogger("BinaryRate");

        #endregion

        #region Конструкторы

        public BinaryRate()
        {
            InitializeComponent();
            Init();
        }

        #endregion

        private void Init()
        {
            var evaluation = TerminalEvaluationHelper.CurrentEvaluation;
            if (evaluation?.HasValidConfigData == true)
            {
                // A missing QuestionUid becomes the default id, and a missing default text becomes
                // an empty string, so the call never gets a null fallback.
                Message = LanguageContext.TranslateWithDefault(evaluation.ConfigData.QuestionUid.GetValueOrDefault(),
                    evaluation.ConfigData.QuestionUidDefaultValue ?? string.Empty);

                _logger.Info($"Відображення вікна з питанням \"{Message}\".");
            }
            else
            {
                _logger.Info($"Неможливо відобразити вікно, недостатньо інформації (RatingType: {evaluation?.RatingType}).");
                // Runs from the constructor when the evaluation is null or its config data is not
                // valid, so the dialog closes before the client can answer.
                UIDispatcher.CloseDialogWindow();
            }
        }

        #region Свойства

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                // Notifies the view so the bound question text refreshes when Init sets it.
                NotifyPropertyChanged("Message");
            }
        }
        #endregion

        private void No_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _logger.Warn($"Клієнт відповів НІТ.");
            CompleteRate("0");
            UIDispatcher.CloseDialogWindow();
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _logger.Info($"Клієнт відмовився відповісти на питання.");
            // No CompleteRate call here, so declining leaves no answer recorded.
            UIDispatcher.CloseDialogWindow();
        }

        private void Yes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _logger.Info($"Клієнт відповів ТАК.");
            CompleteRate("1");
            UIDispatcher.CloseDialogWindow();
        }
    }
}
