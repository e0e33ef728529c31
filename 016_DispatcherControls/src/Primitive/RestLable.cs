/*
 * A member-less BaseControl; its default style is keyed by this type.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;
	using Base;

	public class RestLable : BaseControl
	{
		static RestLable()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof (RestLable), new FrameworkPropertyMetadata(typeof (RestLable)));
		}
	}
}
