/*
 * Counts down a set number of seconds as a progress value that falls from MaxValue to MinValue,
 * and raises Timeout when it runs out. Start resets the values and starts a background
 * System.Timers.Timer. Each Elapsed tick recomputes the remaining time from the wall clock rather
 * than by counting ticks, updates CurrentValue and TimerValue, and posts the TimeIsEnding and
 * TimeIsEnd dependency properties to the UI dispatcher. Unloading the control disposes the timer,
 * after which Start and Stop do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Dispatcher.Controls.Base;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Timers;

namespace Dispatcher.Controls.Primitive
{
	public class CircularTimer : BaseControl, IDisposable
	{
		#region Dispose

		private bool _disposed = false;
		/// <summary>
		/// No Interval is set, so ticks come at the timer's 100 ms default, and Elapsed is raised
		/// on a thread-pool thread, not the UI thread.
		/// </summary>
		private System.Timers.Timer animateTimer = new System.Timers.Timer() { AutoReset = true, Enabled = false };

		#endregion

		#region Events

		public event EventHandler Timeout;

		#endregion

		#region Dependance Propertys



		#region Interval

		public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(int), typeof(CircularTimer), new PropertyMetadata(120, PropertyChangedCallback));
		public int Interval
		{
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		#endregion

		#region EndingTime

		public static readonly DependencyProperty EndingTimeProperty = DependencyProperty.Register("EndingTime", typeof(int), typeof(CircularTimer), new PropertyMetadata(10, PropertyChangedCallback));
		public int EndingTime
		{
			get { return (int)GetValue(EndingTimeProperty); }
			set { SetValue(EndingTimeProperty, value); }
		}

		#endregion

		#region TimeIsEnding

		public static readonly DependencyProperty TimeIsEndingProperty = DependencyProperty.Register("TimeIsEnding", typeof(bool), typeof(CircularTimer), new PropertyMetadata(false, PropertyChangedCallback));
		public bool TimeIsEnding
		{
			get { return (bool)GetValue(TimeIsEndingProperty); }
			set { SetValue(TimeIsEndingProperty, value); }
		}

		#endregion

		#region TimeIsEnd

		public static readonly DependencyProperty TimeIsEndProperty = DependencyProperty.Register("TimeIsEnd", typeof(bool), typeof(CircularTimer), new PropertyMetadata(false, PropertyChangedCallback));
		public bool TimeIsEnd
		{
			get { return (bool)GetValue(TimeIsEndProperty); }
			set { SetValue(TimeIsEndProperty, value); }
		}

		#endregion

		/// <summary>
		/// This is not a dependency property, so Start and the timeout path raise its change
		/// notification by hand.
		/// </summary>
		public bool AnimationIsEnabled { get { return !TimeIsEnd; } }

		#endregion

		#region Properties

		private double _minValue;
		public double MinValue
		{
			get { return _minValue; }
			set
			{
				if (_minValue == value) return;
				_minValue = value;
				NotifyPropertyChanged("MinValue");
			}
		}

		private double _maxValue;
		public double MaxValue
		{
			get { return _maxValue; }
			set
			{
				if (_maxValue == value) return;
				_maxValue = value;
				NotifyPropertyChanged("MaxValue");
			}
		}

		private double _currentValue;
		public double CurrentValue
		{
			get { return _currentValue; }
			set
			{
				if (_currentValue == value) return;
				_currentValue = value;
				NotifyPropertyChanged("CurrentValue");
			}
		}

		private TimeSpan _timerValue;
		public TimeSpan TimerValue
		{
			get { return _timerValue; }
			set
			{
				if (_timerValue.TotalSeconds == value.TotalSeconds)
					return;

				_timerValue = value;
				NotifyPropertyChanged("TimerValue");
			}
		}

		#endregion

		static CircularTimer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularTimer), new FrameworkPropertyMetadata(typeof(CircularTimer)));
		}

		#region Constructor

		public CircularTimer()
		{
			animateTimer.Elapsed += TimerElapsed;
			Unloaded += CircularTimerUnloaded;
		}

		private void CircularTimerUnloaded(object sender, RoutedEventArgs e)
		{
			// Unhooks itself before disposing. Once disposed the timer is null, so reloading the
			// control does not restart the countdown.
			Unloaded -= CircularTimerUnloaded;
			Dispose();
		}

		#endregion

		#region Methodes

		public void Start()
		{
			TimeIsEnding = false;
			TimeIsEnd = false;
			NotifyPropertyChanged("AnimationIsEnabled");
			// With the defaults of 120 s and 10 s, MaxValue becomes 120000 ms and the warning
			// threshold is 110 s of elapsed time.
			_interval = TimeSpan.FromSeconds(this.Interval);
			CurrentValue = MaxValue = _interval.TotalMilliseconds;
			_endingTime = (int)_interval.TotalSeconds - this.EndingTime;
			MinValue = 0.0;
			_startTime = DateTime.Now;
			animateTimer?.Start();
		}

		public void Stop()
		{
			animateTimer?.Stop();
		}

		public void Dispose()
		{
			// Repeated calls return early. Afterwards Start and Stop find a null timer and do
			// nothing.
			if (_disposed || animateTimer == null)
				return;
			_disposed = true;
			animateTimer.Elapsed -= TimerElapsed;
			Stop();
			animateTimer = null;
		}

		#endregion



		#region Private Fields

		private DateTime _startTime;
		private TimeSpan _interval;
		private int _endingTime;

		#endregion

		#region Methodes

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			//Compute Value for ProgressBar
			TimeSpan currentInterval = DateTime.Now - _startTime;
			// Elapsed time is measured from _startTime, so a late or skipped tick does not make
			// the countdown drift.
			double newCurrentValue = MaxValue - currentInterval.TotalMilliseconds;
			bool timeIsEnding = false;

			if (currentInterval.TotalSeconds >= _endingTime)
			{
				timeIsEnding = true;
			}

			TimerValue = _interval - currentInterval;

			//If ProgessBar value is <= 0, Stop 
			if (CurrentValue <= MinValue)
			{
				// The test reads the value left by the previous tick, so Timeout fires on the tick
				// after the computed value first reaches or passes zero. The event runs on the
				// timer thread.
				CurrentValue = 0;
				currentInterval = TimeSpan.Zero;

				animateTimer?.Stop();
				Timeout?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				CurrentValue = newCurrentValue;
			}

			// Dependency properties may only be written on the UI thread, so these updates are
			// posted to the dispatcher. TimeIsEnd is set once CurrentValue has been forced to
			// exactly MinValue.
			Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
			{
				if (TimeIsEnding != timeIsEnding)
				{
					TimeIsEnding = timeIsEnding;
				}

				if (CurrentValue == MinValue)
				{
					TimeIsEnd = true;
					NotifyPropertyChanged("AnimationIsEnabled");
				}
			}));
		}

		#endregion
	}
}
