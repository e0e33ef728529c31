using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Helpers;

namespace Dispatcher.Controls.Primitive
{
	/// <summary>
	/// Shows formatted text (the markup of VisualHelpers.SetFormattedText). Used as an element it
	/// holds its own TextBlock: WrapText or TextWrapping wrap the lines, HorizontalContentAlignment
	/// aligns them, AutoSize shrinks the text to fit. FormattedText is also an attached property
	/// that fills any TextBlock it is set on.
	/// </summary>
	public class TextBlockFormattedText : ContentControl
	{
		/// <summary>
		/// Attached so it can be set on a plain TextBlock. OnLayoutPropertyChanged serves both that
		/// use and the control's own.
		/// </summary>
		public static readonly DependencyProperty FormattedTextProperty =
			DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockFormattedText),
				new PropertyMetadata(null, OnLayoutPropertyChanged));

		public static readonly DependencyProperty WrapTextProperty =
			DependencyProperty.Register("WrapText", typeof(bool), typeof(TextBlockFormattedText), new PropertyMetadata(false, OnLayoutPropertyChanged));

		/// <summary>
		/// Shares TextBlock's property through AddOwner, with NoWrap as the default here.
		/// </summary>
		public static readonly DependencyProperty TextWrappingProperty =
			TextBlock.TextWrappingProperty.AddOwner(typeof(TextBlockFormattedText), new FrameworkPropertyMetadata(TextWrapping.NoWrap, OnLayoutPropertyChanged));

		public static readonly DependencyProperty AutoSizeProperty =
			DependencyProperty.Register("AutoSize", typeof(bool), typeof(TextBlockFormattedText), new PropertyMetadata(false, OnLayoutPropertyChanged));

		private readonly TextBlock _textBlock = new TextBlock();

		static TextBlockFormattedText()
		{
			// Overridden so that alignment changes also run Update; the default stays Left.
			HorizontalContentAlignmentProperty.OverrideMetadata(typeof(TextBlockFormattedText),
				new FrameworkPropertyMetadata(HorizontalAlignment.Left, OnLayoutPropertyChanged));
		}

		public TextBlockFormattedText()
		{
			Content = _textBlock;
		}

		public static string GetFormattedText(DependencyObject element)
		{
			return (string)element.GetValue(FormattedTextProperty);
		}

		public static void SetFormattedText(DependencyObject element, string value)
		{
			element.SetValue(FormattedTextProperty, value);
		}

		public string FormattedText
		{
			get { return GetFormattedText(this); }
			set { SetFormattedText(this, value); }
		}

		public bool WrapText
		{
			get { return (bool)GetValue(WrapTextProperty); }
			set { SetValue(WrapTextProperty, value); }
		}

		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		public bool AutoSize
		{
			get { return (bool)GetValue(AutoSizeProperty); }
			set { SetValue(AutoSizeProperty, value); }
		}

		private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// On a plain TextBlock only the new text is applied. Wrapping, alignment and AutoSize
			// belong to the control alone.
			if (d is TextBlock textBlock)
			{
				textBlock.SetFormattedText((string)e.NewValue);
			}
			else if (d is TextBlockFormattedText control)
			{
				// Any layout property change reapplies everything: wrapping, alignment, text and
				// the Viewbox.
				control.Update();
			}
		}

		private void Update()
		{
			// WrapText true wins; TextWrapping is used only while WrapText is false.
			_textBlock.TextWrapping = WrapText ? TextWrapping.Wrap : TextWrapping;
			switch (HorizontalContentAlignment)
			{
				case HorizontalAlignment.Center:
					_textBlock.TextAlignment = TextAlignment.Center;
					break;
				case HorizontalAlignment.Right:
					_textBlock.TextAlignment = TextAlignment.Right;
					break;
				// Stretch is shown as justified text.
				case HorizontalAlignment.Stretch:
					_textBlock.TextAlignment = TextAlignment.Justify;
					break;
				default:
					_textBlock.TextAlignment = TextAlignment.Left;
					break;
			}
			_textBlock.SetFormattedText(FormattedText);

			if (AutoSize && !(Content is Viewbox))
			{
				// Cleared first because _textBlock can have only one logical parent. It must leave
				// this control before it becomes the Viewbox's child.
				Content = null;
				// DownOnly shrinks long text to fit but never enlarges short text.
				Content = new Viewbox { StretchDirection = StretchDirection.DownOnly, Child = _textBlock };
			}
			else if (!AutoSize && !(Content is TextBlock))
			{
				((Viewbox)Content).Child = null;
				// Detached from the Viewbox first, for the same single-parent rule.
				Content = _textBlock;
			}
		}
	}
}
