using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Button whose look comes from the skin's style for this type.
	/// </summary>
	public class SmallButton : BaseButton
	{
		static SmallButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SmallButton), new FrameworkPropertyMetadata(typeof(SmallButton)));
		}
	}
}
