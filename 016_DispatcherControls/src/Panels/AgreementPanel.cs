using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Panels
{
	/// <summary>
	/// "I agree to the terms" panel: each tap toggles IsAgreed, which the page checks before it
	/// lets the client go on.
	/// </summary>
	public class AgreementPanel : BaseControl
	{
		public static readonly DependencyProperty IsAgreedProperty =
			DependencyProperty.Register("IsAgreed", typeof(bool), typeof(AgreementPanel),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));

		static AgreementPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AgreementPanel), new FrameworkPropertyMetadata(typeof(AgreementPanel)));
		}

		public bool IsAgreed
		{
			get { return (bool)GetValue(IsAgreedProperty); }
			set { SetValue(IsAgreedProperty, value); }
		}

		protected override RoutedEventArgs RaiseClickedEvent()
		{
			IsAgreed = !IsAgreed;
			return base.RaiseClickedEvent();
		}
	}
}
