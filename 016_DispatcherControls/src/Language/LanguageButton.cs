/*
 * A templated control that only carries data for a language choice: a culture name, display text,
 * a selection flag and three bitmap images, all stored as dependency properties with no change
 * callbacks. It runs no logic of its own; its look comes from the default style found through the
 * key set in the static constructor, and its property-update hook has an empty body.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Language
{
    public class LanguageButton : BaseControl
    {
        /// <summary>
        /// Only stored: nothing in this class reads it, so what it does depends on bindings in the
        /// style or on code that holds the control.
        /// </summary>
        public static readonly DependencyProperty CultureNameProperty = DependencyProperty.Register("CultureName", typeof(string), typeof(LanguageButton), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty NormalSourceProperty = DependencyProperty.Register("NormalSource", typeof(BitmapImage), typeof(LanguageButton), new PropertyMetadata(default(BitmapImage)));

        public static readonly DependencyProperty PressedSourceProperty = DependencyProperty.Register("PressedSource", typeof(BitmapImage), typeof(LanguageButton), new PropertyMetadata(default(BitmapImage)));

        /// <summary>
        /// Defaults to false. Like the other properties here it has no change callback, so setting
        /// it only updates whatever is bound to it.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(LanguageButton), new PropertyMetadata(false));

        public static readonly DependencyProperty DisplayTextProperty =
            DependencyProperty.Register("DisplayText", typeof(string), typeof(LanguageButton), new PropertyMetadata(default(string)));

        /// <summary>
        /// A third image, kept apart from the normal and pressed images; it defaults to null like
        /// them.
        /// </summary>
        public static readonly DependencyProperty FlagSourseProperty =
            DependencyProperty.Register("FlagSourse", typeof(BitmapImage), typeof(LanguageButton),
                new PropertyMetadata(default(BitmapImage)));

        static LanguageButton()
        {
            // Makes WPF look up the default style keyed by LanguageButton instead of the one keyed
            // by the base type, so the theme style for this type supplies its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LanguageButton), new FrameworkPropertyMetadata(typeof(LanguageButton)));
        }

        public string CultureName
        {
            get { return (string)GetValue(CultureNameProperty); }
            set { SetValue(CultureNameProperty, value); }
        }

        public BitmapImage NormalSource
        {
            get { return (BitmapImage)GetValue(NormalSourceProperty); }
            set { SetValue(NormalSourceProperty, value); }
        }

        public BitmapImage PressedSource
        {
            get { return (BitmapImage)GetValue(PressedSourceProperty); }
            set { SetValue(PressedSourceProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public BitmapImage FlagSourse
        {
            get { return (BitmapImage)GetValue(FlagSourseProperty); }
            set { SetValue(FlagSourseProperty, value); }
        }

        /// <summary>
        /// Empty body, so a property update reported through this hook causes no work in this
        /// control.
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
