/*
 * Decides, from the question's layout type, whether the survey's Next button may be enabled for
 * text-input answers.
 */
using System.Linq;
using System.Windows.Controls;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey
{
  public partial class InputLayout
  {
    public InputLayout()
    {
      InitializeComponent();
    }

    public override bool SurveyNextButtonEnabled(System.Collections.Generic.IEnumerable<AnswerViewModel> surveyAnswers)
    {
      switch (Question.LayoutType)
      {
        case AnswerTypeEnum.Edit:
        case AnswerTypeEnum.EditMask:
          // One non-empty AnswerData is enough; an empty answer sequence gives false.
          return surveyAnswers.Any(r => !string.IsNullOrEmpty(r.AnswerData));
        case AnswerTypeEnum.MultiEdit:
          // Every answer must be filled: with 3 answers and 2 filled, 2 != 3 gives false.
          return surveyAnswers.Count(r => !string.IsNullOrEmpty(r.AnswerData)) == Question.Answers.Count;
      }

      // Any other layout type never blocks the Next button.
      return true;
    }
  }
}
