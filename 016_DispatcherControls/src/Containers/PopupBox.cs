using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Containers
{
	/// <summary>
	/// Dialog with the skin's popup frame. IsPopupForPopup marks a dialog shown over another
	/// dialog (it closes only that upper layer); ButtonsVisibility shows or hides its buttons.
	/// </summary>
	public class PopupBox : BasePopupBox
	{
		public static readonly DependencyProperty IsPopupForPopupProperty =
			DependencyProperty.Register("IsPopupForPopup", typeof(bool), typeof(PopupBox), new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty ButtonsVisibilityProperty =
			DependencyProperty.Register("ButtonsVisibility", typeof(Visibility), typeof(PopupBox), new PropertyMetadata(Visibility.Visible, PropertyChangedCallback));

		static PopupBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
		}

		public bool IsPopupForPopup
		{
			get { return (bool)GetValue(IsPopupForPopupProperty); }
			set { SetValue(IsPopupForPopupProperty, value); }
		}

		public Visibility ButtonsVisibility
		{
			get { return (Visibility)GetValue(ButtonsVisibilityProperty); }
			set { SetValue(ButtonsVisibilityProperty, value); }
		}
	}
}
