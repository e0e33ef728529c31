/*
 * Plain content control, used as SegmentedButton's PART_Segment, whose only code gives it its own
 * default style key.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons.Composite
{
	public class SegmentedButtonView : BaseContentControl
	{
		static SegmentedButtonView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedButtonView),
				new FrameworkPropertyMetadata(typeof(SegmentedButtonView)));
		}
	}
}
