/*
 * A control that adds no state or behavior here and only points its default style key at its own
 * type.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Animations
{
	public class HeaderGarlandsAnimations:BaseControl
	{
		static HeaderGarlandsAnimations()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderGarlandsAnimations), new FrameworkPropertyMetadata(typeof(HeaderGarlandsAnimations)));
		}

		public HeaderGarlandsAnimations()
		{
		}
	}
}
