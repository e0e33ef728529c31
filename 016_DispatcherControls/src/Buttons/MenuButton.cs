using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Button whose look comes from the skin's style for this type.
	/// </summary>
	public class MenuButton : BaseButton
	{
		static MenuButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuButton), new FrameworkPropertyMetadata(typeof(MenuButton)));
		}
	}
}
