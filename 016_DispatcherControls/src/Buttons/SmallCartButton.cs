using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Small button whose look comes from the skin's style for this type.
	/// </summary>
	public class SmallCartButton : BaseButton
	{
		static SmallCartButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SmallCartButton), new FrameworkPropertyMetadata(typeof(SmallCartButton)));
		}
	}
}
