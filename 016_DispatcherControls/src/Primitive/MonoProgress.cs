/*
 * A control with no members of its own; its static constructor only redirects the default style
 * key, so its theme style draws it.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class MonoProgress : BaseControl
	{
		static MonoProgress()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(MonoProgress),
				new FrameworkPropertyMetadata(typeof(MonoProgress)));
		}
	}
}
