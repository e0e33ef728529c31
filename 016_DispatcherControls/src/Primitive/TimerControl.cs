using System;
using System.Windows;
using System.Windows.Threading;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	/// <summary>
	/// Countdown shown on a page: RemainingTime goes from Timeout seconds down to 0 once a second,
	/// and TimePassed is raised at 0. StartTimer restarts the count; without startImmediately the
	/// count waits until the control is loaded.
	/// </summary>
	public class TimerControl : BaseControl
	{
		public static readonly DependencyProperty TimeoutProperty =
			DependencyProperty.Register("Timeout", typeof(int), typeof(TimerControl), new PropertyMetadata(0, PropertyChangedCallback));

		public static readonly DependencyProperty RemainingTimeProperty =
			DependencyProperty.Register("RemainingTime", typeof(int), typeof(TimerControl), new PropertyMetadata(0, PropertyChangedCallback));

		private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

		public event EventHandler TimePassed;

		static TimerControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimerControl), new FrameworkPropertyMetadata(typeof(TimerControl)));
		}

		public TimerControl()
		{
			_timer.Tick += TimerTick;
			// Unloading stops the count without raising TimePassed, and loading again does not
			// resume it; StartTimer does.
			Unloaded += (s, e) => _timer.Stop();
		}

		public int Timeout
		{
			get { return (int)GetValue(TimeoutProperty); }
			set { SetValue(TimeoutProperty, value); }
		}

		public int RemainingTime
		{
			get { return (int)GetValue(RemainingTimeProperty); }
			set { SetValue(RemainingTimeProperty, value); }
		}

		public void StartTimer(bool startImmediately = false)
		{
			// Stopped first, so a restart begins a full second before the next tick at the full
			// Timeout.
			_timer.Stop();
			RemainingTime = Timeout;
			if (startImmediately || IsLoaded)
			{
				_timer.Start();
			}
			else
			{
				// Without this, a timer started before load would tick for a control that isn't
				// shown yet.
				Loaded += StartWhenLoaded;
			}
		}

		public void StopTimer()
		{
			_timer.Stop();
		}

		private void StartWhenLoaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribed so that only the first Loaded after StartTimer starts the count.
			Loaded -= StartWhenLoaded;
			_timer.Start();
		}

		private void TimerTick(object sender, EventArgs e)
		{
			// Timeout 3 shows 2, 1, 0, and TimePassed comes at the third second. With Timeout 0,
			// TimePassed comes on the first tick, one second after the start.
			if (RemainingTime > 0)
			{
				RemainingTime--;
			}
			if (RemainingTime == 0)
			{
				_timer.Stop();
				TimePassed?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
