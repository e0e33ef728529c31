using System;
using System.Windows;
using System.Windows.Threading;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	/// <summary>
	/// Seconds left of Interval, counted down once a second between Start and Stop; the skin's
	/// style shows RemainingTime.
	/// </summary>
	public class StopwatchTimer : BaseControl
	{
		public static readonly DependencyProperty IntervalProperty =
			DependencyProperty.Register("Interval", typeof(int), typeof(StopwatchTimer), new PropertyMetadata(0, PropertyChangedCallback));

		public static readonly DependencyProperty RemainingTimeProperty =
			DependencyProperty.Register("RemainingTime", typeof(int), typeof(StopwatchTimer), new PropertyMetadata(0, PropertyChangedCallback));

		private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

		static StopwatchTimer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StopwatchTimer), new FrameworkPropertyMetadata(typeof(StopwatchTimer)));
		}

		public StopwatchTimer()
		{
			_timer.Tick += (s, e) =>
			{
				if (RemainingTime > 0)
				{
					RemainingTime--;
				}
				if (RemainingTime == 0)
				{
					_timer.Stop();
				}
			};
			Unloaded += (s, e) => _timer.Stop();
		}

		public int Interval
		{
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		public int RemainingTime
		{
			get { return (int)GetValue(RemainingTimeProperty); }
			set { SetValue(RemainingTimeProperty, value); }
		}

		public void Start()
		{
			RemainingTime = Interval;
			_timer.Start();
		}

		public void Stop()
		{
			_timer.Stop();
		}
	}
}
