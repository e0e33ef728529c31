using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// TextBlock counterpart of BaseControl: PropertyChangedCallback hands a dependency property
	/// change to OnPropertyUpdated, which raises PropertyChanged under its name.
	/// </summary>
	public class TextBlockBase : TextBlock, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TextBlockBase)?.OnPropertyUpdated(e);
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
