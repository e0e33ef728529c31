using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using log4net;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// Common base of the library's templated controls: dependency properties registered with
	/// PropertyChangedCallback end in OnPropertyUpdated, which raises PropertyChanged for them.
	/// A press and release of the left button (or a tap) on an enabled control raises the
	/// bubbling Clicked event, which pages catch for all their buttons at once.
	/// </summary>
	public class BaseControl : Control, INotifyPropertyChanged
	{
		public static readonly ILog Logger = LogManager.GetLogger(typeof(BaseControl));

		/// <summary>
		/// The same log under the short name that the banner and commission controls use.
		/// </summary>
		protected static ILog cu => Logger;

		public static readonly RoutedEvent ClickedEvent =
			EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseControl));

		private bool _isPressed;

		public BaseControl()
		{
			Unloaded += OnUnloaded;
		}

		/// <summary>
		/// When true (the default), the control's bindings are cleared once it is unloaded, so a
		/// page that is left does not stay bound to long-lived sources.
		/// </summary>
		public bool ClearBindingsWhenUnloadingAnElement { get; set; } = true;

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (ClearBindingsWhenUnloadingAnElement)
			{
				BindingOperations.ClearAllBindings(this);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event RoutedEventHandler Clicked
		{
			add { AddHandler(ClickedEvent, value); }
			remove { RemoveHandler(ClickedEvent, value); }
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			_isPressed = IsEnabled;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			_isPressed = false;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (_isPressed && IsEnabled)
			{
				_isPressed = false;
				RaiseClickedEvent();
			}
		}

		protected virtual RoutedEventArgs RaiseClickedEvent()
		{
			var args = new RoutedEventArgs(ClickedEvent, this);
			RaiseEvent(args);
			return args;
		}

		public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as BaseControl)?.OnPropertyUpdated(e);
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
