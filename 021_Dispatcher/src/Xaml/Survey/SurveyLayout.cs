using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey
{
    /// <summary>
    /// Base of the survey question pages (the layouts): the question, its answers in sort order and
    /// whether Next may be pressed. A checked toggle or a selected list item marks its answer as
    /// chosen (AnswerData holds the answer's text); unchecking drops it.
    /// </summary>
    public class SurveyLayout : Page
    {
        public SurveyLayout()
        {
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler((s, e) => Choose(e, true)));
            AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler((s, e) => Choose(e, false)));
            AddHandler(Selector.SelectedEvent, new RoutedEventHandler((s, e) => Choose(e, true)));
            AddHandler(Selector.UnselectedEvent, new RoutedEventHandler((s, e) => Choose(e, false)));
        }

        public SurveyQuestion Question { get; private set; }

        public AnswerViewModel[] Answers { get; private set; } = new AnswerViewModel[0];

        public bool NextEnabled => SurveyNextButtonEnabled(Answers);

        /// <summary>Whether the answers given allow going on. Any state does, unless a layout says otherwise.</summary>
        public virtual bool SurveyNextButtonEnabled(IEnumerable<AnswerViewModel> surveyAnswers)
        {
            return true;
        }

        /// <summary>Shows the question; its answers carry the answer that led to it.</summary>
        public void SetQuestion(SurveyQuestion question, int? parentAnswerId)
        {
            Question = question;
            Answers = (question.Answers ?? new List<SurveyAnswer>())
                .OrderBy(a => a.SortOrder)
                .Select(a => new AnswerViewModel(a) { ParentAnswerId = parentAnswerId })
                .ToArray();
            foreach (var answer in Answers)
            {
                answer.PropertyChanged += (s, e) => NotifyPropertyChanged("NextEnabled");
            }

            DataContext = this;
            NotifyPropertyChanged("Question");
            NotifyPropertyChanged("Answers");
            NotifyPropertyChanged("NextEnabled");
        }

        private static void Choose(RoutedEventArgs e, bool chosen)
        {
            var answer = (e.OriginalSource as FrameworkElement)?.DataContext as AnswerViewModel;
            if (answer != null)
            {
                answer.AnswerData = chosen ? answer.AnswerText : null;
            }
        }
    }
}
