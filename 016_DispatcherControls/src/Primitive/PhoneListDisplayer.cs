/*
 * A templated control that exposes a bindable list of PhoneToDispaly items, each an operator icon
 * and a phone string. The property has no change callback, so the control itself does no work when
 * the list changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Primitive
{
	public class PhoneListDisplayer : Control
	{
		static PhoneListDisplayer()
		{
			ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<PhoneToDispaly>), typeof(PhoneListDisplayer), new PropertyMetadata(null));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PhoneListDisplayer), new FrameworkPropertyMetadata(typeof (PhoneListDisplayer)));
		}

		public IEnumerable<PhoneToDispaly> ItemsSource
		{
			get { return (IEnumerable<PhoneToDispaly>) GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public static readonly DependencyProperty ItemsSourceProperty;
	}

	public class PhoneToDispaly
	{
		public OperatorIcon Icon { get; set; }
		public string Phone { get; set; }
	}
}
