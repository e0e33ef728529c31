/*
 * Exposes one string dependency property, Value, for the control's default style to show; it is
 * null by default and runs no logic here beyond the base PropertyChangedCallback.
 */
using System;
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class CountLable : BaseControl
	{
		static CountLable()
		{
			ValueProperty = DependencyProperty.Register("Value", typeof(string),
				typeof(CountLable), new PropertyMetadata(null, PropertyChangedCallback));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CountLable), new FrameworkPropertyMetadata(typeof(CountLable)));
		}
		
		public static readonly DependencyProperty ValueProperty;

		public string Value
		{
			get { return (String)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
	}
}
