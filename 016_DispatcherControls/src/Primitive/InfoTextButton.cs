/*
 * A templated control holding a single Text value for its style to display. The static constructor
 * points the default style key at this type, so the theme style written for InfoTextButton
 * applies.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class InfoTextButton : BaseControl
	{
		static InfoTextButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(InfoTextButton),
				new FrameworkPropertyMetadata(typeof(InfoTextButton)));
		}

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(
				"Text",
				typeof(string),
				typeof(InfoTextButton),
				new PropertyMetadata(null));

		public string Text
		{
			get => (string) GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}
	}
}
