/*
 * A templated control exposing a decimal Value for its template to display. The value defaults to
 * zero, and changes are routed through the PropertyChangedCallback handler these controls share.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class NumberDisplayer : BaseControl
	{
		static NumberDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(NumberDisplayer),
				new FrameworkPropertyMetadata(typeof(NumberDisplayer)));
		}

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(decimal),
				typeof(NumberDisplayer),
				new PropertyMetadata(default(decimal),
					PropertyChangedCallback));

		public decimal Value
		{
			get => (decimal) GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}
	}
}
