/*
 * Wraps a SurveyAnswer for WPF binding: its ID, text, order and branching properties read and
 * write the wrapped object, while AnswerData and ParentAnswerId live only in this view model. Each
 * setter except ParentAnswerId's raises PropertyChanged with the property's name, so bound
 * controls refresh; AnswerData holds what the user entered, which InputLayout checks before
 * enabling Next.
 */
using System.ComponentModel;
using Dispatcher.Controls.Annotations;
using Garvifen.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey.SurveyViewModel
{
  public class AnswerViewModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Set only by the SurveyAnswer constructor; the delegating properties read and write through
    /// it.
    /// </summary>
    private SurveyAnswer surveyAnswer;
    private string answerData;

    public int AnswerID
    {
      get { return surveyAnswer.AnswerID; }
      set { surveyAnswer.AnswerID = value; OnPropertyChanged("AnswerID"); }
    }

    public int QuestionID
    {
      get { return surveyAnswer.QuestionID; }
      set { surveyAnswer.QuestionID = value; OnPropertyChanged("QuestionID"); }
    }

    public string AnswerText
    {
      get { return surveyAnswer.AnswerText; }
      set { surveyAnswer.AnswerText = value; OnPropertyChanged("AnswerText"); }
    }

    public int? SortOrder
    {
      get { return surveyAnswer.SortOrder; }
      set { surveyAnswer.SortOrder = value; OnPropertyChanged("SortOrder"); }
    }

    public int? NextQuestionId
    {
      get { return surveyAnswer.NextQuestionId; }
      set { surveyAnswer.NextQuestionId = value; OnPropertyChanged("NextQuestionId"); }
    }

    public string AnswerData
    {
      get { return answerData; }
      set { answerData = value; OnPropertyChanged("AnswerData"); }
    }

    /// <summary>
    /// Plain auto-property: it raises no change notification.
    /// </summary>
    public int? ParentAnswerId { get; set; }

    public AnswerViewModel(SurveyAnswer surveyAnswer)
    {
      this.surveyAnswer = surveyAnswer;
    }
    
    /// <summary>
    /// Leaves surveyAnswer null, so only AnswerData and ParentAnswerId can be used on an instance
    /// built this way.
    /// </summary>
    public AnswerViewModel()
    {
      
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
