using System.Linq;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Survey;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.BusinessObjects.Survey;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Commands of the survey run from the service menu (its session is kept by SurveyHelper).
    /// </summary>
    public static class SurveyCommands
    {
        /// <summary>
        /// Starts a survey session on the question list of the signed-in user group profile.
        /// </summary>
        public static readonly ICommand StartTestCommand = new RelayCommand(
            o =>
            {
                SurveyHelper.StartSurvey();
            });

        /// <summary>
        /// Opens the chosen question (SurveyQuestion parameter) of the list.
        /// </summary>
        public static readonly ICommand SelectQuestionCommand = new RelayCommand(
            o =>
            {
                SurveyHelper.LoadQuestion(o as SurveyQuestion);
            },
            o => o is SurveyQuestion);

        /// <summary>
        /// Stores the answers given on the question page (SurveyLayout parameter) and goes on.
        /// </summary>
        public static readonly ICommand NextCommand = new RelayCommand(
            o =>
            {
                var layout = (SurveyLayout)o;
                SurveyHelper.AnswerQuestion(layout.Question, layout.Answers);
            },
            o => o is SurveyLayout);

        /// <summary>
        /// A one-choice answer (AnswerViewModel parameter): it is the answer of the shown question,
        /// stored at once.
        /// </summary>
        public static readonly ICommand ChooseAnswerCommand = new RelayCommand(
            o =>
            {
                var answer = (AnswerViewModel)o;
                var layout = UIDispatcher.ScreenContent as SurveyLayout;
                if (layout == null)
                {
                    return;
                }

                foreach (var other in layout.Answers)
                {
                    other.AnswerData = null;
                }
                answer.AnswerData = answer.AnswerText;
                SurveyHelper.AnswerQuestion(layout.Question, layout.Answers.Where(a => a == answer));
            },
            o => o is AnswerViewModel);

        /// <summary>
        /// Ends the session and signs the user out of the service menu.
        /// </summary>
        public static readonly ICommand ExitCommand = new RelayCommand(
            o =>
            {
                SurveyHelper.FinishSurvey();
            });
    }
}
