/*
 * A PageButton that counts down once per second from Timeout and shows the remaining seconds as
 * its Content. Each tick of a System.Timers.Timer calls UpdateTimerText, which hands UI changes to
 * Run.OnUiThread, raises HalfTimePassed when the count meets half of Timeout, and at zero stops
 * the timer, optionally sets TimeIsUp and raises TimePassed. Loaded and Unloaded attach and detach
 * the tick handler.
 */
using System;
using System.Timers;
using Dispatcher.Controls.Base;
using Utilities;
using System.Windows;
using System.Windows.Threading;

namespace Dispatcher.Controls.Buttons
{
	public class TimerButton : PageButton
	{
		/// <summary>
		/// Interval of 1000 ms with AutoReset, so Elapsed fires every second until stopped.
		/// </summary>
		private readonly Timer timer = new Timer(1000) { AutoReset = true };

		private int _currentTimerValue;

		/// <summary>
		/// Integer half of Timeout: 120 gives 60, 5 gives 2, and 1 gives 0, in which case the
		/// half-time and end checks match on the same call.
		/// </summary>
		private int _halfTimeout;

		private bool _needSetTimeIsUp;

		public static readonly DependencyProperty TimeoutProperty =
			DependencyProperty.Register("Timeout", typeof(int), typeof(TimerButton),
				new PropertyMetadata(120, PropertyChangedCallback));

		public static readonly DependencyProperty TimeIsUpProperty =
			DependencyProperty.Register("TimeIsUp", typeof(bool), typeof(TimerButton),
				new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty AutoStartProperty =
			DependencyProperty.Register("AutoStart", typeof(bool), typeof(TimerButton),
				new PropertyMetadata(true, PropertyChangedCallback));

		public event EventHandler HalfTimePassed;
		public event EventHandler TimePassed;

		static TimerButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimerButton),
				new FrameworkPropertyMetadata(typeof(TimerButton)));
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			timer.Elapsed += TimerTick;

			Unloaded += TimerButton_Unloaded;
			Loaded += TimerButton_Loaded;

			// AutoStart is read here, once the control is initialized.
			if (AutoStart)
			{
				StartTimer();
			}
		}

		private void TimerButton_Unloaded(object sender, RoutedEventArgs e)
		{
			timer.Elapsed -= TimerTick;
			timer.Stop();
			Unloaded -= TimerButton_Unloaded;
		}

		private void TimerButton_Loaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding keeps a single subscription each, however often Loaded fires;
			// this restores what Unloaded removed but does not restart the timer.
			timer.Elapsed -= TimerTick;
			timer.Elapsed += TimerTick;
			Unloaded -= TimerButton_Unloaded;
			Unloaded += TimerButton_Unloaded;
		}

		public int Timeout
		{
			get { return (int)GetValue(TimeoutProperty); }
			set { SetValue(TimeoutProperty, value); }
		}

		public bool TimeIsUp
		{
			get { return (bool)GetValue(TimeIsUpProperty); }
			set { SetValue(TimeIsUpProperty, value); }
		}

		public bool AutoStart
		{
			get { return (bool)GetValue(AutoStartProperty); }
			set { SetValue(AutoStartProperty, value); }
		}

		public void StartTimer(bool needSetTimeIsUp = true)
		{
			_needSetTimeIsUp = needSetTimeIsUp;
			_currentTimerValue = Timeout;
			_halfTimeout = Timeout / 2;
			UpdateTimerText();
			timer.Start();
		}

		public void StopTimer()
		{
			timer.Stop();
		}

		public void ContinueTimer()
		{
			// Resumes from the current count without resetting it; once the count is zero only
			// StartTimer starts again.
			if (_currentTimerValue > 0)
			{
				timer.Start();
			}
		}

		private void UpdateTimerText()
		{
			if (_currentTimerValue > 0)
			{
				Run.OnUiThread(this, () =>
				{
					_currentTimerValue--;
					Content = _currentTimerValue;
				}, DispatcherPriority.Normal);
			}

			if (_currentTimerValue == _halfTimeout)
			{
				Run.OnUiThread(this, () =>
				{
					if (HalfTimePassed != null)
						HalfTimePassed(this, EventArgs.Empty);
				}, DispatcherPriority.Normal);
			}

			if (_currentTimerValue == 0)
			{
				timer.Stop();

				if (_needSetTimeIsUp)
				{
					Run.OnUiThread(this, () =>
					{
						TimeIsUp = true;
					}, DispatcherPriority.Normal);
				}

				// Unlike the other notifications this is raised directly, on whichever thread runs
				// this method; for ticks that is the timer's pool thread.
				if (TimePassed != null)
					TimePassed(this, EventArgs.Empty);
			}
		}

		private void TimerTick(object sender, ElapsedEventArgs e)
		{
			UpdateTimerText();
		}
	}
}
