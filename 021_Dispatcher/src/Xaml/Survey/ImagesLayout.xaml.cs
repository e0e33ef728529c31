/*
 * Code-behind for a survey answer list in which picking an answer can branch to a follow-up
 * question, loaded through SurveyHelper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Interfaces.DB;
using log4net;
using Utilities;

namespace Dispatcher.Xaml.Survey
{
  public partial class ImagesLayout
  {
    private static IDBSurveyManager surveyManager;  

    public ImagesLayout()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Resolved from DependencyManager on first use and kept in a static field, so every
    /// ImagesLayout instance shares one manager.
    /// </summary>
    public static IDBSurveyManager SurveyManager => surveyManager ?? (surveyManager = DependencyManager.Resolve<IDBSurveyManager>());

    private void ListAnswers_OnSelected(object sender, RoutedEventArgs e)
    {
      // Only ListBoxItem senders whose Content is an AnswerViewModel can go further; anything else
      // falls through to the null check below.
      if (!(sender is ListBoxItem listBox)) return;
      var answer = listBox.Content as SurveyViewModel.AnswerViewModel;
      var nextQuestionId = answer?.NextQuestionId;

      // Answers without a NextQuestionId end here; otherwise the parent answer and sub-question
      // flag are stored before the next question is loaded.
      if (!nextQuestionId.HasValue) return;
      Helpers.SurveyHelper.ParentAnswerId = answer.AnswerID;
      Helpers.SurveyHelper.IsSubQuestion = true;
      Helpers.SurveyHelper.LoadQuestion(SurveyManager.GetSurveyQuestion(nextQuestionId.Value));
    }
  }
}
