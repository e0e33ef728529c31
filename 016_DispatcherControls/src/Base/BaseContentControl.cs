using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// ContentControl counterpart of BaseControl: PropertyChangedCallback hands a dependency
	/// property change to OnPropertyUpdated, which raises PropertyChanged under its name.
	/// </summary>
	public class BaseContentControl : ContentControl, INotifyPropertyChanged
	{
		public static readonly ILog Logger = LogManager.GetLogger(typeof(BaseContentControl));

		public event PropertyChangedEventHandler PropertyChanged;

		public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as BaseContentControl)?.OnPropertyUpdated(e);
		}

		public virtual void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			NotifyPropertyChanged(args.Property.Name);
		}

		public void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
