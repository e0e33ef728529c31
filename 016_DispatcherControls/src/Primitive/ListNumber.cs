/*
 * A templated control carrying one Text value, typically a list number string, for its template to
 * show. Its default style key is redirected to this type so its own theme style is used.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class ListNumber : BaseControl
	{
		static ListNumber()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(ListNumber),
				new FrameworkPropertyMetadata(typeof(ListNumber)));
		}

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(
				"Text",
				typeof(string),
				typeof(ListNumber),
				new PropertyMetadata(null));

		public string Text
		{
			get => (string) GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}
	}
}
