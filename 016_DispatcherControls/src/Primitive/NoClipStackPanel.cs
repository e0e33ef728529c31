/*
 * A StackPanel that returns no layout clip unless ClipToBounds is set, so children can draw past
 * their layout slot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dispatcher.Controls.Primitive
{
	public class NoClipStackPanel : StackPanel
	{
		protected override Geometry GetLayoutClip(Size layoutSlotSize)
		{
			return ClipToBounds ? base.GetLayoutClip(layoutSlotSize) : null;
		}
	}
}
