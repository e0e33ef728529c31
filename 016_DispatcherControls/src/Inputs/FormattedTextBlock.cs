/*
 * Shows rich text in a TextBlock whose content comes from the FormattedText string. A change with
 * non-empty text is passed to SetFormattedText, while null or empty text clears the existing
 * inlines. The change callbacks of WrapText and HorizontalContentAlignment turn those values into
 * the TextBlock's TextWrapping and TextAlignment. AutoSize and TextEllipsisFormattingTag are only
 * stored, for the style to read. The PropertyChanged event is raised only through
 * NotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Annotations;
using Dispatcher.Controls.Helpers;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Inputs
{
    public class FormattedTextBlock : TextBlock, INotifyPropertyChanged
    {
        public static readonly DependencyProperty FormattedTextProperty;

        static FormattedTextBlock()
        {
            // Registered in the static constructor together with its change callback. The default
            // null never invokes the callback, so nothing is built from this property until it is
            // first set.
            FormattedTextProperty = DependencyProperty.Register(nameof(FormattedText), typeof(string), typeof(FormattedTextBlock), new PropertyMetadata(default(string), FormattedTextPropertyChangedCallback));

            // Points the default style key at this type, so a theme style keyed on
            // FormattedTextBlock is used instead of the plain TextBlock style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedTextBlock), new FrameworkPropertyMetadata(typeof(FormattedTextBlock)));
        }

        /// <summary>
        /// Reads the property back instead of using the event args, which at this point gives the
        /// new value. Clearing on null or empty keeps runs from a previous value from lingering.
        /// </summary>
        private static void FormattedTextPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var ftb = (FormattedTextBlock)dependencyObject;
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

        /// <summary>
        /// The callback fires only on a change, so with the default false the TextBlock keeps its
        /// own TextWrapping until WrapText is first set to true.
        /// </summary>
        public static readonly DependencyProperty WrapTextProperty = DependencyProperty.Register(nameof(WrapText), typeof(bool), typeof(FormattedTextBlock),
            new PropertyMetadata(false, (d, e) => ((TextBlock)d).TextWrapping = (bool)e.NewValue ? TextWrapping.Wrap : TextWrapping.NoWrap));

        public static readonly DependencyProperty AutoSizeProperty = DependencyProperty.Register(nameof(AutoSize), typeof(bool), typeof(FormattedTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty TextEllipsisFormattingTagProperty = DependencyProperty.Register(nameof(TextEllipsisFormattingTag), typeof(string), typeof(FormattedTextBlock), new PropertyMetadata(default(string)));

        /// <summary>
        /// Center and Right map to the matching TextAlignment. Every other value, for example
        /// Stretch, falls back to Left.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register(nameof(HorizontalContentAlignment), typeof(HorizontalAlignment), typeof(FormattedTextBlock),
            new PropertyMetadata(HorizontalAlignment.Left, (d, e) => ((TextBlock)d).TextAlignment = (HorizontalAlignment)e.NewValue == HorizontalAlignment.Center ? TextAlignment.Center
                : (HorizontalAlignment)e.NewValue == HorizontalAlignment.Right ? TextAlignment.Right : TextAlignment.Left));

        /// <summary>Wraps the lines (TextWrapping.Wrap).</summary>
        public bool WrapText
        {
            get { return (bool)GetValue(WrapTextProperty); }
            set { SetValue(WrapTextProperty, value); }
        }

        /// <summary>Read by the skin's style for this type.</summary>
        public bool AutoSize
        {
            get { return (bool)GetValue(AutoSizeProperty); }
            set { SetValue(AutoSizeProperty, value); }
        }

        /// <summary>Read by the skin's style for this type.</summary>
        public string TextEllipsisFormattingTag
        {
            get { return (string)GetValue(TextEllipsisFormattingTagProperty); }
            set { SetValue(TextEllipsisFormattingTagProperty, value); }
        }

        /// <summary>Aligns the lines (TextAlignment).</summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot leave the invocation on null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
