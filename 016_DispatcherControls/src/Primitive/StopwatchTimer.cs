using System.Windows;

namespace Dispatcher.Controls.Primitive
{
	/// <summary>
	/// Countdown of Interval seconds between Start and Stop (a TimerControl under the names the
	/// timeout dialogs use); the skin's style for this type shows RemainingTime.
	/// </summary>
	public class StopwatchTimer : TimerControl
	{
		static StopwatchTimer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StopwatchTimer), new FrameworkPropertyMetadata(typeof(StopwatchTimer)));
		}

		public int Interval
		{
			get { return Timeout; }
			set { Timeout = value; }
		}

		public void Start()
		{
			StartTimer(true);
		}

		public void Stop()
		{
			StopTimer();
		}
	}
}
