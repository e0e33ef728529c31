using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Interfaces.ClientService;
using log4net;
using Utilities;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// ContentControl counterpart of BaseControl: PropertyChangedCallback hands a dependency
	/// property change to OnPropertyUpdated, which raises PropertyChanged under its name.
	/// </summary>
	public class BaseContentControl : ContentControl, INotifyPropertyChanged
	{
		public static readonly ILog Logger = LogManager.GetLogger(typeof(BaseContentControl));

		private static IClientServiceContext _clientServiceContext;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The client's service context, for screens and dialogs alike.
		/// </summary>
		protected IClientServiceContext ClienServiseContext =>
			_clientServiceContext ?? (_clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());

		/// <summary>
		/// When this control is the dialog's content and the dialog closes, UIDispatcher raises its
		/// DialogWindowClosed event; NeedReloadAfterClosePopup then reloads the page under the dialog.
		/// </summary>
		public bool NeedInvokeCloseEvent { get; set; } = true;

		public bool NeedReloadAfterClosePopup { get; set; }

		public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as BaseContentControl)?.OnPropertyUpdated(e);
		}

		public virtual void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			NotifyPropertyChanged(args.Property.Name);
		}

		public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
