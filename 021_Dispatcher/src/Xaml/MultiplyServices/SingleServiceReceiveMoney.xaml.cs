/*
 * Runs the money-receiving screen for a single service and controls which of its buttons are
 * enabled while bills are accepted. OnInitialized works out once whether the amount may be edited
 * and whether the payment-method button must stay off. UpdateButtonsState and OnPaymentAllowed
 * then apply those flags to the buttons. The exact-amount button pauses payment receiving on a
 * background thread and opens the money keyboard on the UI thread. When the keyboard closes, the
 * service becomes fixed-price if a non-zero amount was entered, and the page reloads.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
	public partial class SingleServiceReceiveMoney : MoneyReceivePage
	{
		private bool _isEnablePaymentMethodButton;

		/// <summary>
		/// True when the terminal is the only available payment method, which keeps the
		/// payment-method button disabled.
		/// </summary>
		private bool _disablePaymentButton;

		/// <summary>
		/// Computed once in OnInitialized and reused by UpdateButtonsState.
		/// </summary>
		private bool _allowSumEdit;

		public bool IsEnablePaymentMethodButton
		{
			get
			{
				return _isEnablePaymentMethodButton;
			}
			set
			{
				_isEnablePaymentMethodButton = value;
				NotifyPropertyChanged("IsEnablePaymentMethodButton");
			}
		}

		public SingleServiceReceiveMoney()
		{
			// The pay method becomes the terminal unless one is already set whose type is cash.
			if (ClientServiceContext.PayMethod == 0 || ClientServiceContext.PayMethod.PayMethodType() != PaymentMethodTypes.Cash.GetId())
			{
				ClientServiceContext.PayMethod = PaymentMethod.PaymentTerminal.GetId();
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			IClientService currentItem = base.ClientServiceManager.CurrentItem;
			// Editing is allowed unless the real price is fixed and not yet entered. For example,
			// IsFixedPriceReal true with FixedPriceEntered false disables the button.
			EnterExactAmountButton.IsEnabled = (_allowSumEdit = (!currentItem.IsFixedPriceReal || (currentItem.IsFixedPriceReal && currentItem.FixedPriceEntered)));
			_disablePaymentButton = (currentItem.AvailablePaymentMethods.Count() == 1 && currentItem.AvailablePaymentMethods.FirstOrDefault() == PaymentMethod.PaymentTerminal.GetId());
		}

		protected override void OnPageUnloaded()
		{
			try
			{
				// Cleanup errors are swallowed so that base.OnPageUnloaded always runs.
				VerificationButton.Command = null;
				gif.IsPlayed = false;
				gif.StaticImageSource = null;
				gif.Source = null;
			}
			catch
			{
			}
			base.OnPageUnloaded();
		}

		protected override void UpdateButtonsAfterStackingABill()
		{
			VerificationButton.IsEnabled = ModuleContext.ClientServiceManager.CanBeVerified;
		}

		private void BackClick(object sender, RoutedEventArgs e)
		{
			// The child services are replaced with their parent even while bills are being
			// accepted. Only the navigation back is skipped in that case.
			if (base.ClientServiceManager.CurrentItem?.ParentService?.HasVariable("communal_template") == true || base.ClientServiceManager.CurrentItem?.ParentService?.HasVariable("orders_products") == true)
			{
				base.ClientServiceManager.ReplaceChildervicesWithParentService(base.ClientServiceManager.CurrentItem.ParentService);
			}
			if (!MoneyReceivePage.InBillAcceptance)
			{
				UIDispatcher.GoToPreviousPageSkipVerification();
			}
		}

		protected override void UpdateButtonsState(bool value)
		{
			MainMenu.IsEnabled = value;
			// The check against true treats a missing service or a null flag as not excluded from
			// the cart.
			MultiplyServices.IsEnabled = (!base.ClientServiceManager.CurrentItem.IsRecommendedPrice && value && base.ClientServiceManager.CurrentItem?.Service?.Service?.IsExcludedFromCart != true);
			EnterExactAmountButton.IsEnabled = (_allowSumEdit && !base.ClientServiceManager.CurrentItem.IsRecommendedPrice && value);
			Back.IsEnabled = (value && base.EnabledBackButton);
			// This method only ever turns Pay off. Turning it back on is left to OnPaymentAllowed.
			if (!value)
			{
				Pay.IsEnabled = value;
			}
			IsEnablePaymentMethodButton = (!_disablePaymentButton && value);
			VerificationButton.IsEnabled = (value && ModuleContext.ClientServiceManager.CanBeVerified);
			PaymentPage.Logger.Info(string.Format("UpdateButtonsAfterStackingABill ({0})", Pay.IsEnabled));
		}

		protected override void OnPaymentAllowed()
		{
			// If Pay was already clicked, the button stays off and the flag is consumed, so the
			// next call evaluates normally.
			if (base.IsPayClicked)
			{
				Pay.IsEnabled = false;
				base.IsPayClicked = false;
				return;
			}
			if (base.ClientServiceManager.CurrentItem.IsFixedPrice)
			{
				// A fixed-price service can be paid only when it is paid, partially paid, or
				// allows partial payment.
				Pay.IsEnabled = (base.ClientServiceManager.CurrentItem.IsPaid || base.ClientServiceManager.CurrentItem.IsPartialPaid || base.ClientService.AllowPartialPay);
				return;
			}
			Pay.IsEnabled = true;
			PaymentPage.Logger.Info(string.Format("OnPaymentAllowed ({0})", Pay.IsEnabled));
		}

		private void EnterExactAmountButtonClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.ShowValidationWindow();
			Run.OnBackgroundThread(delegate
			{
				try
				{
					ModuleContext.PaymentsReceiver.PauseReceive();
					base.ClienServiseContext.PausePayment();
					// The fixed price is cleared while the keyboard is open, and the close
					// callback sets it again only for a non-zero amount.
					base.ClientService.IsFixedPrice = false;
					Action close = delegate
					{
						decimal? userMoneyInput = base.ClientService.UserMoneyInput;
						// A zero or empty amount clears the input and cash. Any other amount sets
						// FixedPriceEntered, so after the reload OnInitialized still keeps the
						// exact-amount button enabled.
						if (userMoneyInput.GetValueOrDefault() == decimal.Zero)
						{
							base.ClientService.UserMoneyInput = null;
							base.ClientService.UserMoneyCash = null;
						}
						else
						{
							base.ClientService.IsFixedPrice = true;
							base.ClientService.FixedPriceEntered = true;
						}
						UIDispatcher.LoadPage(UIDispatcher.CurrentPage, false, true);
					};
					Run.OnUiThread(null, delegate
					{
						UIDispatcher.ShowMoneyInputKeyboard(null, null, null, close);
					});
				}
				catch (Exception ex)
				{
					PaymentPage.Logger.Error(ex);
				}
				finally
				{
					// The validation window is closed even on error. The keyboard itself is opened
					// separately through Run.OnUiThread.
					UIDispatcher.CloseDialogWindow();
				}
			}, 2, ThreadPriority.Highest);
		}
	}
}
