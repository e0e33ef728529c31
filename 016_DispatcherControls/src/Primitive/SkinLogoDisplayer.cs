/*
 * A UserControl whose only code makes its default style, keyed by this type, apply.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;
	using System.Windows.Controls;

	using Base;

	public class SkinLogoDisplayer : UserControl
	{
		static SkinLogoDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SkinLogoDisplayer), new FrameworkPropertyMetadata(typeof(SkinLogoDisplayer)));
		}
	}
}
