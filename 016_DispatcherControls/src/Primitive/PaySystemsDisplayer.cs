/*
 * A control with no members of its own; the static constructor makes its default style keyed by
 * this type apply.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;
	using System.Windows.Controls;

	public class PaySystemsDisplayer : Control
	{
		static PaySystemsDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PaySystemsDisplayer), new FrameworkPropertyMetadata(typeof(PaySystemsDisplayer)));
		}
	}
}
