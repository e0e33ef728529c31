using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dispatcher.Controls.AttachedProperties
{
	/// <summary>
	/// Shrinks a TextBlock's FontSize in 0.5 steps until the measured text height is no more than
	/// MaxHeight. It only ever lowers the size, starting from the current FontSize.
	/// </summary>
	public static class AutoFontSizeBehavior
	{
		public static readonly DependencyProperty EnableAutoFontSizeProperty =
			DependencyProperty.RegisterAttached("EnableAutoFontSize", typeof(bool), typeof(AutoFontSizeBehavior), new PropertyMetadata(false, OnEnableAutoFontSizeChanged));

		/// <summary>
		/// Holds one Handlers per enabled TextBlock. Detach removes the entry, so a block can be
		/// enabled again afterwards.
		/// </summary>
		private static readonly Dictionary<TextBlock, Handlers> _handlers = new Dictionary<TextBlock, Handlers>();

		public static void SetEnableAutoFontSize(DependencyObject element, bool value)
		{
			element.SetValue(EnableAutoFontSizeProperty, value);
		}

		public static bool GetEnableAutoFontSize(DependencyObject element)
		{
			return (bool)element.GetValue(EnableAutoFontSizeProperty);
		}

		private static void OnEnableAutoFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TextBlock textBlock)
			{
				if ((bool)e.NewValue)
				{
					// Setting true twice would otherwise subscribe the events twice.
					if (_handlers.ContainsKey(textBlock))
					{
						return;
					}

					var handler = new Handlers(textBlock);
					_handlers[textBlock] = handler;
					handler.Attach();
				}
				else
				{
					if (_handlers.TryGetValue(textBlock, out var handler))
					{
						handler.Detach();
					}
				}
			}
		}

		private class Handlers
		{
			private readonly TextBlock _textBlock;

			public Handlers(TextBlock textBlock)
			{
				_textBlock = textBlock;
			}

			public void Attach()
			{
				_textBlock.Loaded += OnLoaded;
				_textBlock.SizeChanged += OnSizeChanged;
				_textBlock.Unloaded += OnUnloaded;
			}

			public void Detach()
			{
				_textBlock.Loaded -= OnLoaded;
				_textBlock.SizeChanged -= OnSizeChanged;
				_textBlock.Unloaded -= OnUnloaded;
				_handlers.Remove(_textBlock);
			}

			private void OnLoaded(object sender, RoutedEventArgs e)
			{
				if (!GetEnableAutoFontSize(_textBlock) || (_handlers.TryGetValue(_textBlock, out var current) && current != this))
				{
					_textBlock.Loaded -= OnLoaded;
					_textBlock.Unloaded -= OnUnloaded;
					return;
				}

				_handlers[_textBlock] = this;
				_textBlock.SizeChanged -= OnSizeChanged;
				_textBlock.SizeChanged += OnSizeChanged;
				AdjustFontSize(_textBlock);
			}

			private void OnSizeChanged(object sender, SizeChangedEventArgs e)
			{
				AdjustFontSize(_textBlock);
			}

			private void OnUnloaded(object sender, RoutedEventArgs e)
			{
				// Unloading removes the entry and the size event. Loaded stays subscribed, so a block
				// loaded again is registered and adjusted again.
				_textBlock.SizeChanged -= OnSizeChanged;
				_handlers.Remove(_textBlock);
			}
		}

		private static void AdjustFontSize(TextBlock textBlock)
		{
			// If size is 0, don't adjust font size
			if (textBlock.ActualWidth == 0 || textBlock.ActualHeight == 0)
			{
				return;
			}

			// Initial font size and minimum limit
			var fontSize = textBlock.FontSize;
			const double minFontSize = 1; // Prevent infinite loop if there is very little space

			// Create a typeface for the TextBlock
			var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

			// Create FormattedText with text considering current settings
			var formattedText = CreateFormattedText(textBlock, fontSize, typeface);

			// Check if the text height fits within MaxHeight
			while (formattedText.Height > textBlock.MaxHeight && fontSize > minFontSize)
			{
				fontSize -= 0.5; // Decrease font size

				// Recreate FormattedText with the new font size
				formattedText = CreateFormattedText(textBlock, fontSize, typeface);
			}

			// Set the found appropriate font size
			textBlock.FontSize = fontSize;
		}

		// Helper method for creating FormattedText
		private static FormattedText CreateFormattedText(TextBlock textBlock, double fontSize, Typeface typeface)
		{
			var formattedText = new FormattedText(
				textBlock.Text,
				CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				typeface,
				fontSize,
				Brushes.Black // Not important for measurement
			)
			{
				MaxTextWidth = textBlock.ActualWidth,
				MaxTextHeight = double.MaxValue,
				TextAlignment = textBlock.TextAlignment,
				Trimming = TextTrimming.None
			};

			if (textBlock.LineHeight > 0)
			{
				formattedText.LineHeight = textBlock.LineHeight;
			}

			return formattedText;
		}
	}
}
