/*
 * A Button that only sets its own default style key, taking its look from a theme style keyed by
 * this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Primitive
{
	public class CheckPaymentStatus : Button
	{
		static CheckPaymentStatus()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckPaymentStatus), new FrameworkPropertyMetadata(typeof(CheckPaymentStatus)));
		}
	}
}
