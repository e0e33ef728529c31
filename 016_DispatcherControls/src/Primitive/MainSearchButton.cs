/*
 * A BaseButton subclass whose static constructor only redirects the default style key, so its look
 * comes from its own theme style.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class MainSearchButton : BaseButton
	{
		static MainSearchButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(MainSearchButton),
				new FrameworkPropertyMetadata(typeof(MainSearchButton)));
		}
	}
}
