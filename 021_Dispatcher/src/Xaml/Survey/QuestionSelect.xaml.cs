/*
 * Code-behind for a survey question picker that fills its selector from the survey manager.
 */
using System;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Interfaces.DB;
using Utilities;
using Dispatcher.ServiceMenu;

namespace Dispatcher.Xaml.Survey
{
  public partial class QuestionSelect
  {
    public QuestionSelect()
    {
      InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // Runs after base initialization and asks only for the questions tied to the current user
      // group profile id.
      SurveyQuestionsSelector.ItemsSource = SurveyHelper.SurveyManager.GetSurveyQuestions(ServiceMenuContext.Instance.UserGroupProfileId);
    }
  }
}
