/*
 * MainBigServiceButton whose only change is its own default style key, so it can be styled
 * separately.
 */
using System.Windows;

namespace Dispatcher.Controls.Buttons
{
	public class TopServiceButton : MainBigServiceButton
	{
		static TopServiceButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TopServiceButton), new FrameworkPropertyMetadata(typeof(TopServiceButton)));
		}
	}
}
