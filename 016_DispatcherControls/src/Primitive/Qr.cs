/*
 * A templated control that exposes one Text string, null by default. Any QR rendering of that text
 * is left to its default style.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;

	using Base;

	using Interfaces.ClientService;

	using Utilities;

	public class Qr : BaseControl
	{
		static Qr()
		{
			TextProperty = DependencyProperty.Register(
				"Text",
				typeof(string),
				typeof(Qr),
				new PropertyMetadata(null)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof (Qr), new FrameworkPropertyMetadata(typeof (Qr)));
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty TextProperty;
	}
}
