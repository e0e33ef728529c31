/*
 * An on-screen numeric keypad that forwards each key press to whichever IBaseInput is assigned as
 * AttachedControl. A click on any button inside the control bubbles up to one handler, which maps
 * it to clear-all, clear-last or append-text on that input. When AttachedControl is swapped, the
 * old input's highlight is turned off and the new one's is turned on. With no attached control,
 * every key press is silently ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons.Keyboard;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Keyboards
{
    public class NumberKeyboard : BaseControl
    {
        public NumberKeyboard()
        {
            // Binding to itself lets the template bind directly to DotVisibility and the other
            // properties of this control.
            DataContext = this;
            // Registering for ButtonBase.ClickEvent at this level catches clicks that bubble up
            // from every button in the template, so individual keys need no handlers.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // Only NumberKeyboardButton clicks are handled, and any other button inside the
            // template is ignored.
            var source = routedEventArgs.OriginalSource as NumberKeyboardButton;
            if (source != null)
            {
                // The NumClearAll name check must come before the general Other case, because both
                // match Key == Other and every other Other key is treated as backspace.
                if (source.Key == NumberKeyboardButton.ButtonKeys.Other && source.Name == "NumClearAll")
                {
                    ClearAll();
                }
                else if (source.Key == NumberKeyboardButton.ButtonKeys.Other)
                {
                    ClearLast();
                }
                else if (source.Content != null)
                {
                    // Digit and dot keys send their Content as text, so the key's visible caption
                    // is exactly what gets appended.
                    Add(source.Content.ToString());
                }
            }
        }

        /// <summary>
        /// Registered as a nullable Visibility that defaults to Hidden, so the dot key is not shown
        /// until a caller sets this property.
        /// </summary>
        public static readonly DependencyProperty DotVisibilityProperty = DependencyProperty.Register("DotVisibility", typeof(Visibility?),
            typeof(NumberKeyboard), new PropertyMetadata(Visibility.Hidden, PropertyChangedCallback));

        public static readonly DependencyProperty AttachedControlProperty =
            DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(NumberKeyboard), new PropertyMetadata(null, PropertyChangedCallback));

        public IBaseInput AttachedControl
        {
            get { return (IBaseInput)GetValue(AttachedControlProperty); }
            set { SetValue(AttachedControlProperty, value); }
        }

        public Visibility? DotVisibility
        {
            get { return (Visibility?)GetValue(DotVisibilityProperty); }
            set { SetValue(DotVisibilityProperty, value); }
        }

        private void Add(string content)
        {
            // Null or empty captions and the absence of an attached input both turn the key press
            // into a no-op.
            if(!string.IsNullOrEmpty(content) && AttachedControl != null)
            {
                AttachedControl.Add(content);
            }
        }

        private void ClearLast()
        {
            if (AttachedControl != null)
            {
                AttachedControl.ClearLast();
            }
        }

        private void ClearAll()
        {
            if (AttachedControl != null)
            {
                AttachedControl.ClearAll();
            }
        }

        static NumberKeyboard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberKeyboard), new FrameworkPropertyMetadata(typeof(NumberKeyboard)));
        }

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {

            // Moving the highlight from the old input to the new one makes the highlighted field
            // follow the keypad's target. Either side may be null when the keypad is first
            // attached or detached.
            if (args.Property == AttachedControlProperty)
            {
                var oldControl = args.OldValue as IBaseInput;
                var newControl = args.NewValue as IBaseInput;
                if(oldControl != null)
                {
                    oldControl.SetHighlight(false);
                }

                if(newControl != null)
                {
                    newControl.SetHighlight(true);
                }
            }
            // The base implementation still runs for every property, including AttachedControl.
            base.OnPropertyUpdated(args);
        }
    }
}
