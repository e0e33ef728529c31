/*
 * Shows a countdown popup when a bill would take the non-identified total over its limit, and
 * offers three outcomes. The customer can return the bill, or stack it and go to phone
 * verification; on timeout the bill is stacked and payments are finalized. A one-second
 * System.Timers.Timer fires on a pool thread, so each tick is marshalled to the UI thread before
 * the button text changes. The two stacking paths reset a shared static flag and subscribe to
 * PaymentAllowed before calling StackBill. Their handler then acts once and unsubscribes itself.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces.CashValidator;
using Interfaces.ClientService;
using log4net;
using Garvifen.BusinessObjects;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Utilities;
using Utilities.ExtensionHelpers;
using Timer = System.Timers.Timer;

namespace Dispatcher.MessageBoxes
{
	/// <summary>
	/// Interaction logic for ExceededMaxNonIdentifiedSumMessageBox.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
	public partial class ExceededMaxNonIdentifiedSumMessageBox : PopupBox
	{
		/// <summary>
		/// Static, so it is shared by every instance of this popup. Both stacking paths set it to
		/// false before subscribing, and whichever handler runs first sets it to true so repeated
		/// PaymentAllowed events are ignored.
		/// </summary>
		private static volatile bool _paymentsReceiver_PaymentAllowedCalled;

		public IClientService ClientService { get; private set; }
		private Controls.PaymentFinalizer PaymentFinalizer { get; }

		/// <summary>
		/// AutoReset keeps it ticking every 1000 ms until UpdateTimerText stops it at zero.
		/// </summary>
		private readonly Timer timer = new Timer(1000) { AutoReset = true };
		private int currentTimerValue = 30;

		public ExceededMaxNonIdentifiedSumMessageBox() : base()
		{
			// Uses the current service only when it has UseMaxWithoutClientConfirmation set to
			// true; a null CurrentItem compares as not true and falls back to LastItem.
			ClientService = ClientServiceManager.CurrentItem?.UseMaxWithoutClientConfirmation == true
				? ClientServiceManager.CurrentItem
				: ClientServiceManager.LastItem;

			InitializeComponent();

			PaymentFinalizer = Controls.PaymentFinalizer.Instance;
			DataContext = this;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			ModuleContext.PaymentsReceiver.HoldBillInfinite();

			// Called once before the timer starts, so 30 is shown as 29 at once, and after 29 more
			// ticks the button shows 0 and the timer stops.
			UpdateTimerText();

			timer.Elapsed += new ElapsedEventHandler(TimerTick);
			timer.Start();
		}

		private void UpdateTimerText()
		{
			Run.OnUiThread(this, () =>
			{
				--currentTimerValue;
				TimerButton.Content = currentTimerValue;
				
				if (currentTimerValue <= 0)
				{
					timer.Stop();
				}
				
			});
		}

		private void TimerTick(object sender, ElapsedEventArgs e)
		{
			UpdateTimerText();
		}

		private void ReturnBillClick(object sender, RoutedEventArgs e)
		{
			Logger.Info($"Обрано повернення купюри. Купюру буде повернуто.");
			ModuleContext.CashValidator.ReturnBill();
			UIDispatcher.CloseDialogWindow();
		}

		public override void TimerTimeout()
		{
			Logger.Info($"Вихід по таймауту.");

			_paymentsReceiver_PaymentAllowedCalled = false;
			ModuleContext.PaymentsReceiver.PaymentAllowed += PaymentsReceiver_PaymentAllowed;

			Logger.Info($"Зарахування купюри поверх ліміту.");
			// The limit flag is switched off on the service before StackBill in both stacking
			// paths.
			ClientService.Service.Service.UseMaxNonIdentifiedSum = false;
			ModuleContext.CashValidator.StackBill();
		}

		private void PaymentsReceiver_PaymentAllowed(object sender, EventArgs e)
		{
			if (_paymentsReceiver_PaymentAllowedCalled) return;
			_paymentsReceiver_PaymentAllowedCalled = true;

			ModuleContext.PaymentsReceiver.PaymentAllowed -= PaymentsReceiver_PaymentAllowed;
			
			UIDispatcher.ShowValidationWindow();

			// The validation window is shown first from this handler, and finalization then runs
			// on a highest-priority background thread.
			Run.OnBackgroundThread(() =>
			{
				Logger.Info($@"Закрииття платежів із сторінки ExceededMaxNonIdentifiedSumMessageBox (вихід по таймауту із прийомом купюри поверх ліміту без ідентифікації).");
				PaymentFinalizer.CompleteReceiveAndLoadFinalPage(false);
			}, priority: System.Threading.ThreadPriority.Highest);
		}

		private void GoToPhoneVerificationClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.ShowValidationWindow();

			Logger.Info($"Обрано пройти підтвердження номеру телефону. Купюру буде прийнято поверх ліміту.");
			_paymentsReceiver_PaymentAllowedCalled = false;
			ModuleContext.PaymentsReceiver.PaymentAllowed += AcceptBill;

			Logger.Info($"Зарахування купюри поверх ліміту.");
			ClientService.Service.Service.UseMaxNonIdentifiedSum = false;
			// Stored in the global variables as 1 before the bill is stacked; AcceptBill then
			// marks the service and loads the verification page.
			ClientServiceManager.GlobalVariables.SetValue("InProcessIdentificationForChangeService", 1);
			ModuleContext.CashValidator.StackBill();
		}

		private void AcceptBill(object sender, EventArgs e)
		{
			if (_paymentsReceiver_PaymentAllowedCalled) return;
			_paymentsReceiver_PaymentAllowedCalled = true;

			Logger.Info($"Зараховано купюру поверх ліміту.");

			ModuleContext.PaymentsReceiver.PaymentAllowed -= AcceptBill;
			ClientService["IdentificationOfClientWithAnExceededLimit"] = "1";
			ModuleContext.ClientServiceContext.LoadFinTelVerificationPage();
		}

		private void BoxUnloaded(object sender, RoutedEventArgs e)
		{
			// Detaches the tick handler before disposing, so the timer no longer calls
			// UpdateTimerText for a box that is gone.
			timer.Elapsed -= TimerTick;
			timer.Dispose();
		}
	}
}
