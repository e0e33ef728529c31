/*
 * Content control that holds styling values for an input: a highlight flag, an input icon, an
 * outer border thickness and brush, and a pattern length and start position. Only the two pattern
 * properties register the shared change callback, so only their changes take the base class's
 * change path. The other four only store values.
 */
using System.Windows;
using System.Windows.Media;
using Garvifen.BusinessObjects.CommunalProperties;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Containers
{
    public class TextBoxContainer : BaseContentControl
    {
        #region DependencyProperties

        /// <summary>
        /// Registered without a change callback, like the three properties after it.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(TextBoxContainer),
            new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty InputIconProperty = DependencyProperty.Register("InputIcon", typeof(InputIcon), typeof(TextBoxContainer),
            new PropertyMetadata(default(InputIcon)));

        /// <summary>
        /// Defaults to zero on all sides; the brush below defaults to null.
        /// </summary>
        public static readonly DependencyProperty OuterBorderThicknessProperty = DependencyProperty.Register("OuterBorderThickness", typeof(Thickness), typeof (TextBoxContainer),
            new PropertyMetadata(default(Thickness)));

        public static readonly DependencyProperty OuterBorderBrushProperty = DependencyProperty.Register("OuterBorderBrush", typeof(Brush), typeof(TextBoxContainer),
            new PropertyMetadata(default(Brush)));

        /// <summary>
        /// Both pattern integers default to 0 and accept any int; this class does no range check.
        /// </summary>
        public static readonly DependencyProperty PatternLengthProperty = DependencyProperty.Register("PatternLength", typeof (int), typeof (TextBoxContainer),
            new PropertyMetadata(default(int), PropertyChangedCallback));

        public static readonly DependencyProperty PatternStartPositionProperty = DependencyProperty.Register("PatternStartPosition", typeof(int), typeof(TextBoxContainer),
            new PropertyMetadata(default(int), PropertyChangedCallback));
        #endregion

        #region Properties

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public InputIcon InputIcon
        {
            get { return (InputIcon)GetValue(InputIconProperty); }
            set { SetValue(InputIconProperty, value); }
        }

        /// <summary>
        /// Bindable only marks the property for component-model tools; WPF binding works through
        /// the dependency property either way.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public Thickness OuterBorderThickness
        {
            get { return (Thickness)GetValue(OuterBorderThicknessProperty); }
            set { SetValue(OuterBorderThicknessProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public Brush OuterBorderBrush
        {
            get { return (Brush)GetValue(OuterBorderBrushProperty); }
            set { SetValue(OuterBorderBrushProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public int PatternLength
        {
            get { return (int)GetValue(PatternLengthProperty); }
            set { SetValue(PatternLengthProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public int PatternStartPosition
        {
            get { return (int)GetValue(PatternStartPositionProperty); }
            set { SetValue(PatternStartPositionProperty, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Points DefaultStyleKey at this type, so WPF applies the style keyed by TextBoxContainer.
        /// </summary>
        static TextBoxContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxContainer), new FrameworkPropertyMetadata(typeof(TextBoxContainer)));
        }

        public TextBoxContainer() { }

        #endregion
    }
}
