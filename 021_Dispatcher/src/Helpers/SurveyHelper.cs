using System;
using System.Collections.Generic;
using System.Linq;
using Dispatcher.ServiceMenu;
using Dispatcher.Xaml.Survey;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Interfaces.DB;
using log4net;
using Utilities;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Runs a survey session of a service-menu user: the question list of the user's group, the page
    /// of each question (the layout its answer type asks for), the votes stored for the session and
    /// the follow-up questions the chosen answers lead to.
    /// </summary>
    public static class SurveyHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("SurveyHelper");

        private static IDBSurveyManager surveyManager;

        public static IDBSurveyManager SurveyManager => surveyManager ?? (surveyManager = DependencyManager.Resolve<IDBSurveyManager>());

        /// <summary>Ties the votes of one session together; a new one for every session.</summary>
        public static string SurveyGuid { get; private set; }

        /// <summary>The answer whose follow-up question is loaded next; null for a question of the list.</summary>
        public static int? ParentAnswerId { get; set; }

        /// <summary>Set before LoadQuestion when the question is a follow-up of ParentAnswerId.</summary>
        public static bool IsSubQuestion { get; set; }

        /// <summary>Starts a new session on the question list of the user's group.</summary>
        public static void StartSurvey()
        {
            SurveyGuid = Guid.NewGuid().ToString();
            ParentAnswerId = null;
            IsSubQuestion = false;
            UIDispatcher.LoadPage(new QuestionSelect());
        }

        /// <summary>
        /// Shows the question on the page of its answer type: text inputs for the Edit types, pictures
        /// when its answers have them, else one button per answer (toggles when several may be chosen).
        /// No question (a follow-up that is not there) goes back to the list.
        /// </summary>
        public static void LoadQuestion(SurveyQuestion question)
        {
            if (!IsSubQuestion)
            {
                ParentAnswerId = null;
            }

            IsSubQuestion = false;
            if (question == null)
            {
                Logger.Warn("Вопрос опроса не найден");
                UIDispatcher.LoadPage(new QuestionSelect());
                return;
            }

            SurveyLayout page;
            switch (question.LayoutType)
            {
                case AnswerTypeEnum.Edit:
                case AnswerTypeEnum.MultiEdit:
                case AnswerTypeEnum.EditMask:
                    page = new InputLayout();
                    break;
                default:
                    if (question.Answers != null && question.Answers.Any(a => a.NormalImage != null))
                    {
                        page = new ImagesLayout();
                    }
                    else if (question.LayoutMethod == AnswerMethodEnum.Multiple)
                    {
                        page = new MultiButtonsLayout();
                    }
                    else
                    {
                        page = new ButtonsOneLine();
                    }
                    break;
            }

            page.SetQuestion(question, ParentAnswerId);
            UIDispatcher.LoadPage(page);
        }

        /// <summary>
        /// Stores the votes of the answers given, then shows the follow-up question they lead to, or
        /// the question list.
        /// </summary>
        public static void AnswerQuestion(SurveyQuestion question, IEnumerable<AnswerViewModel> answers)
        {
            var next = SaveVotes(question, answers);
            if (next == null)
            {
                UIDispatcher.LoadPage(new QuestionSelect());
                return;
            }

            ParentAnswerId = next.AnswerID;
            IsSubQuestion = true;
            LoadQuestion(SurveyManager.GetSurveyQuestion(next.NextQuestionId.Value));
        }

        /// <summary>
        /// Stores a vote of the session for every answer given (one with AnswerData) and returns the
        /// first given answer that leads to a follow-up question; null when none does.
        /// </summary>
        public static AnswerViewModel SaveVotes(SurveyQuestion question, IEnumerable<AnswerViewModel> answers)
        {
            var given = answers.Where(a => !string.IsNullOrEmpty(a.AnswerData)).ToList();
            foreach (var answer in given)
            {
                SurveyManager.SaveSurveyVote(new SurveyVoteData
                {
                    SurveyAnswerGuid = SurveyGuid,
                    SurveyQuestionId = question.QuestionId,
                    SurveyAnswerId = answer.AnswerID,
                    AnswerData = answer.AnswerData,
                    UserId = ServiceMenuContext.Instance.UserID
                });
            }

            return given.FirstOrDefault(a => a.NextQuestionId.HasValue);
        }

        /// <summary>Ends the session: the service-menu user is logged out and the start page shown.</summary>
        public static void FinishSurvey()
        {
            SurveyGuid = null;
            ServiceMenuContext.Instance.Clear();
            UIDispatcher.LoadPage("UIStart");
        }
    }
}
