using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Annotations;
using Dispatcher.Controls.Helpers;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Inputs
{
    /// <summary>
    /// TextBlock whose inlines are rebuilt from the FormattedText string each time that property
    /// changes.
    /// </summary>
    public class FormattedTextBlock : TextBlock, INotifyPropertyChanged
    {
        public static readonly DependencyProperty FormattedTextProperty;

        static FormattedTextBlock()
        {
            FormattedTextProperty = DependencyProperty.Register(nameof(FormattedText), typeof(string), typeof(FormattedTextBlock), new PropertyMetadata(default(string), FormattedTextPropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedTextBlock), new FrameworkPropertyMetadata(typeof(FormattedTextBlock)));
        }

        private static void FormattedTextPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var ftb = (FormattedTextBlock)dependencyObject;
            // Null or empty text clears the existing inlines, so content from the previous value
            // does not stay on screen.
            if (!string.IsNullOrEmpty(ftb.FormattedText))
            {
                ftb.SetFormattedText(ftb.FormattedText);
            }
            else
                ftb.Inlines.Clear();

        }

        public string FormattedText
        {
            get { return (string)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
