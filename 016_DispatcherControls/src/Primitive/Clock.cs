/*
 * Runs a ClockTicker for the template to bind to, and starts or stops it to follow the control's
 * IsEnabled value.
 */
using System.Windows;
using System.Windows.Controls;
using Utilities;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class Clock : BaseControl
	{
		#region Dependance Propertys

		public static readonly DependencyProperty IsPageBluredProperty = DependencyProperty.Register("IsPageBlured", typeof(bool), typeof(Clock), new PropertyMetadata(false, PropertyChangedCallback));
		public bool IsPageBlured
		{
			get { return (bool)GetValue(IsPageBluredProperty); }
			set { SetValue(IsPageBluredProperty, value); }
		}
		/// <summary>
		/// Created once per control and never replaced, so bindings to Ticker stay valid.
		/// </summary>
		public ClockTicker Ticker { get; } = new ClockTicker();

		#endregion

		#region Static methodes

		static Clock()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Clock), new FrameworkPropertyMetadata(typeof(Clock)));
		}

		#endregion

		#region Constructors

		public Clock()
		{
			this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(ClockIsEnabledChanged);
			// IsEnabledChanged only fires on later changes, so the initial state is applied here
			// once.
			TriggerTimer();
		}

		#endregion

		#region Methodes declaration

		void ClockIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			TriggerTimer();
		}

		private void TriggerTimer()
		{
			if (this.IsEnabled)
			{
				Ticker.Start();
			}
			else
			{
				Ticker.Stop();
			}
		}
		#endregion
	}
}
