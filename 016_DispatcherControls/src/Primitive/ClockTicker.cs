/*
 * Raises PropertyChanged for Now about once a second after Start, so a binding to Now re-reads
 * DateTime.Now; the timer starts disabled, and its Elapsed handler runs on a thread-pool thread,
 * not the UI thread.
 */
using System;
using System.ComponentModel;
using System.Timers;

namespace Dispatcher.Controls.Primitive
{
	public sealed class ClockTicker : INotifyPropertyChanged
	{
		private readonly Timer _timer = new Timer
		{
			Interval = TimeSpan.FromSeconds(1).TotalMilliseconds,
			Enabled = false
		};

		public ClockTicker()
		{
			_timer.Elapsed += (s, e) => NotifyPropertyChanged(nameof(Now));
		}

		public void Start()
		{
			_timer.Start();
		}

		public void Stop()
		{
			_timer.Stop();
		}

		public DateTime Now => DateTime.Now;

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
