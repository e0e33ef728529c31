using System;
using System.Threading.Tasks;
using System.Windows;
using Interfaces.Device;
using Interfaces.PosTerminal;
using Utilities;

namespace Dispatcher.Controls.PaymentMethodButtons
{
	/// <summary>
	/// Tile of payment by the POS terminal. StartInitializeCompleteTimer checks whether the
	/// terminal answers: IsAvailable holds the answer, and InitializeComplete is raised (on the UI
	/// thread) once it is known, or when the given seconds have passed without one.
	/// </summary>
	public class PosPaymentMethodButton : PaymentMethodButton
	{
		public static readonly DependencyProperty IsAvailableProperty =
			DependencyProperty.Register("IsAvailable", typeof(bool), typeof(PosPaymentMethodButton), new PropertyMetadata(false));

		public event EventHandler InitializeComplete;

		static PosPaymentMethodButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PosPaymentMethodButton), new FrameworkPropertyMetadata(typeof(PosPaymentMethodButton)));
		}

		public bool IsAvailable
		{
			get { return (bool)GetValue(IsAvailableProperty); }
			set { SetValue(IsAvailableProperty, value); }
		}

		public async void StartInitializeCompleteTimer(int timeoutSeconds)
		{
			var check = Task.Run(() => IsTerminalAvailable());
			var finished = await Task.WhenAny(check, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds)));

			// Back on the UI thread here: a check that failed or did not finish in time counts as
			// unavailable.
			IsAvailable = finished == check && check.Status == TaskStatus.RanToCompletion && check.Result;
			InitializeComplete?.Invoke(this, EventArgs.Empty);
		}

		private static bool IsTerminalAvailable()
		{
			using (var manager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>())
			{
				return manager != null && (manager.Device?.IsInitialized == true || manager.Open(true));
			}
		}
	}
}
