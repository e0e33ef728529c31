/*
 * This page lets the user enter the amount for the current client service and moves on to the
 * summary or payment page. On initialization it closes the kiosk lock, chooses the commission
 * processor, and listens for the sum being cleared. The chosen processor follows one rule: with an
 * amount entered, it is CommissionProcessorVat with a fixed price; with none, it is
 * CommissionProcessorStandart without one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Commissions;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MiddlewarePages
{
	/// <summary>
	/// Логика взаимодействия для ServiceMoneyAmountEnter.xaml
	/// </summary>
	public partial class ServiceMoneyAmountEnter
	{
		private System.Windows.Input.ICommand _nextCommand;

		public ServiceMoneyAmountEnter()
		{
			InitializeComponent();
		}
		/// <summary>
		/// EnsureCorrectCommissionProcessor runs here because an amount may already be set when the
		/// page opens. The ClearedEvent handler is added to the page, so it catches the routed
		/// event from a ClearAllButton inside it.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			RequisitesValidator.CloseKioskLock();
			EnsureCorrectCommissionProcessor();
			AddHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(SumClearedTarget));
			base.OnInitialized(e);
		}
		public ICommand NextCommand
		{
			get
			{
				// The command is created on first read and then reused, so bindings keep the same
				// instance.
				return _nextCommand ??
					   (_nextCommand = new RelayCommand((o) =>
				   {
					   UIDispatcher.LoadSummaryOrReceivePaymentPage();
				   }, CanExecuteNext));
			}
		}
		private bool CanExecuteNext(object obj)
		{
			// Both limits are inclusive. With PayMin 10 and PayMax 15000, an input of 10 or 15000
			// enables Next, and 15000.01 does not. A null UserMoneyInput makes both lifted
			// comparisons false, so Next stays disabled until an amount exists.
			return ClientService.UserMoneyInput >= ClientService.PayInfo.PayMin && ClientService.UserMoneyInput <= ClientService.PayInfo.PayMax;
		}
		private void EnterAmount()
		{
			// The VAT processor is set before the keyboard opens, so the amount typed there is
			// handled under it.
			ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
			UIDispatcher.ShowMoneyInputKeyboard();
		}
		private void SumTextBoxMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			EnterAmount();
		}
		private void SumClearedTarget(object sender, RoutedEventArgs routedEventArgs)
		{
			// Clearing both the cash and the input amounts leaves UserMoneyInput without a value.
			// The call below then switches back to the standard processor and a non-fixed price.
			ClientServiceManager.CurrentItem.UserMoneyCash = null;
			ClientServiceManager.CurrentItem.UserMoneyInput = null;
			EnsureCorrectCommissionProcessor();
		}
		private void EnsureCorrectCommissionProcessor()
		{
			if (ClientServiceManager.CurrentItem.UserMoneyInput.HasValue)
			{
				ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
				ClientServiceManager.CurrentItem.IsFixedPrice = true;
			}
			else
			{
				ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
				ClientServiceManager.CurrentItem.IsFixedPrice = false;
			}
		}
		private void BackClick(object sender, RoutedEventArgs e)
		{
			// The last service validation is cleared before leaving, so the previous page does not
			// keep its result.
			ModuleContext.ClientServiceContext.ClearLastServiceValidation();
			UIDispatcher.GoToPreviousPage(null, true);
		}
		protected override void DialogAccept(object sender)
		{
			UIDispatcher.LoadSummaryOrReceivePaymentPage();
		}
		/// <summary>
		/// Accept and OK from a dialog go to the same next page as the Next command, but without
		/// its PayMin/PayMax check.
		/// </summary>
		protected override void DialogOK(object sender)
		{
			UIDispatcher.LoadSummaryOrReceivePaymentPage();
		}
	}
}
