using System.Windows;

namespace Dispatcher.Controls.Helpers
{
	/// <summary>
	/// Raises a routed event on any element that can carry one (UIElement, ContentElement,
	/// UIElement3D); other targets are ignored.
	/// </summary>
	public static class RoutedEventHelper
	{
		public static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
		{
			if (target is UIElement)
			{
				((UIElement)target).RaiseEvent(args);
			}
			else if (target is ContentElement)
			{
				((ContentElement)target).RaiseEvent(args);
			}
			else if (target is UIElement3D)
			{
				((UIElement3D)target).RaiseEvent(args);
			}
		}
	}
}
