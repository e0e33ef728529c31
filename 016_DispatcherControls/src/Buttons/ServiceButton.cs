using System.Windows;
using Dispatcher.Controls.Base;
using Garvifen.BusinessObjects.Service;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Tile of a service or of a group of services. A tap raises BaseControl.ClickedEvent, on
	/// which the services page opens ServiceInfo.
	/// </summary>
	public class ServiceButton : BaseControl
	{
		public static readonly DependencyProperty ServiceInfoProperty =
			DependencyProperty.Register("ServiceInfo", typeof(ServiceInfo), typeof(ServiceButton),
				new PropertyMetadata(null, PropertyChangedCallback));

		static ServiceButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceButton), new FrameworkPropertyMetadata(typeof(ServiceButton)));
		}

		public ServiceInfo ServiceInfo
		{
			get { return (ServiceInfo)GetValue(ServiceInfoProperty); }
			set { SetValue(ServiceInfoProperty, value); }
		}
	}
}
