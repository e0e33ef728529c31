using System;
using System.Windows;
using System.Windows.Input;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// Tappable label that runs ActivateCommand (with itself as the parameter). After an
	/// activation further taps are ignored for ActivationInterval seconds, so that the action is
	/// not started again while its result is still coming.
	/// </summary>
	public class ActivatorLabel : BaseControl
	{
		public static readonly DependencyProperty ActivateCommandProperty =
			DependencyProperty.Register("ActivateCommand", typeof(ICommand), typeof(ActivatorLabel), new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty ActivationIntervalProperty =
			DependencyProperty.Register("ActivationInterval", typeof(byte), typeof(ActivatorLabel), new PropertyMetadata((byte)0, PropertyChangedCallback));

		private DateTime _lastActivation = DateTime.MinValue;

		public ICommand ActivateCommand
		{
			get { return (ICommand)GetValue(ActivateCommandProperty); }
			set { SetValue(ActivateCommandProperty, value); }
		}

		public byte ActivationInterval
		{
			get { return (byte)GetValue(ActivationIntervalProperty); }
			set { SetValue(ActivationIntervalProperty, value); }
		}

		protected override RoutedEventArgs RaiseClickedEvent()
		{
			var now = DateTime.Now;
			if (now - _lastActivation >= TimeSpan.FromSeconds(ActivationInterval) && ActivateCommand?.CanExecute(this) == true)
			{
				_lastActivation = now;
				ActivateCommand.Execute(this);
			}
			return base.RaiseClickedEvent();
		}
	}
}
