using System.Windows;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Large service tile of the main panel; differs from ServiceButton by its default style key,
	/// and the statistics count its taps as the main panel's.
	/// </summary>
	public class MainBigServiceButton : ServiceButton
	{
		static MainBigServiceButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MainBigServiceButton), new FrameworkPropertyMetadata(typeof(MainBigServiceButton)));
		}
	}
}
