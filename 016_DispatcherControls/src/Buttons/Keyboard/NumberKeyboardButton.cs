/*
 * KeyboardButton whose only change is its own default style key, letting number keys get their own
 * style.
 */
using System.Windows;

namespace Dispatcher.Controls.Buttons.Keyboard
{
	public class NumberKeyboardButton : KeyboardButton
	{
		static NumberKeyboardButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberKeyboardButton), new FrameworkPropertyMetadata(typeof(NumberKeyboardButton)));
		}
	}
}
