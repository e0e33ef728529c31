using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Inputs
{
	/// <summary>
	/// Check box of the service menu whose IsChecked is bound to a setting; its look comes from
	/// the skin's style for this type.
	/// </summary>
	public class BindableCheckBox : CheckBox
	{
		static BindableCheckBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableCheckBox), new FrameworkPropertyMetadata(typeof(BindableCheckBox)));
		}
	}
}
