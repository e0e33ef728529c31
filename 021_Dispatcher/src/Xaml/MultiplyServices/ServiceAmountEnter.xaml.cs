/*
 * Lets the user type the amount to pay for the current client service and commits it when Next is
 * pressed. The constructor clears any amount left from an earlier visit. Each change in the money
 * box refreshes the commission grid and may reject a sum above PayMax. CanExecuteNextCommand
 * decides whether Next is enabled. ExecuteNextCommand either sends the user to verification or
 * stores the cash sums, the fixed-price flag and a commission processor, then hands off to
 * NextAction or requisites validation. _savedValue connects Next, unload and ValidationFailed, so
 * that leaving without a committed amount resets the service's amount fields.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
	public partial class ServiceAmountEnter : Page
	{
		/// <summary>
		/// Set to true only after ExecuteNextCommand has written the amounts. While it is false,
		/// unloading the page wipes them.
		/// </summary>
		private bool _savedValue;

		public ICommand NextCommand { get; private set; }

		public Action<object> NextAction { get; set; }

		public ICommand BackCommand { get; set; }

		public bool CanBeVerified => ModuleContext.ClientServiceManager.CanBeVerified;

		public ServiceAmountEnter()
		{
			InitializeComponent();
			MoneyBox.ContentChanged += MoneyBox_ContentChanged;
			Unloaded += ServiceAmountEnter_Unloaded;
			NextCommand = new RelayCommand(ExecuteNextCommand, CanExecuteNextCommand);
			BackCommand = new RelayCommand(delegate
			{
				UIDispatcher.GoToPreviousPage(null, true);
			});
			// The page's Next and Back buttons are bound during InitializeComponent, before their commands are set.
			NotifyPropertyChanged("NextCommand");
			NotifyPropertyChanged("BackCommand");
			// A value left from an earlier visit is cleared here, so the page always opens blank
			// with the commission grid recalculated.
			if (base.ClientService.UserMoneyInput.HasValue)
			{
				base.ClientService.IsFixedPrice = false;
				base.ClientService.TotalCashSum = decimal.Zero;
				base.ClientService.UserMoneyCash = null;
				base.ClientService.UserMoneyInput = null;
				base.ClientService.UsedCommission = null;
				ComissionGrid.Update();
			}
		}

		private void ServiceAmountEnter_Unloaded(object sender, RoutedEventArgs e)
		{
			if (!_savedValue)
			{
				base.ClientService.IsFixedPrice = false;
				base.ClientService.TotalCashSum = decimal.Zero;
				base.ClientService.UserMoneyCash = null;
				base.ClientService.UserMoneyInput = null;
				base.ClientService.UsedCommission = null;
			}
			MoneyBox.ContentChanged -= MoneyBox_ContentChanged;
			// The command is nulled and the change is announced, so the bound button holds no
			// command once the page is gone.
			NextCommand = null;
			NotifyPropertyChanged("NextCommand");
			// The handler removes itself, so the cleanup runs once per load.
			Unloaded -= ServiceAmountEnter_Unloaded;
		}

		private void MoneyBox_ContentChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ServiceInfo service = base.ClientService.Service;
			// This rejects an amount only when verification is impossible. If verification is
			// possible, an amount above PayMax is kept and ExecuteNextCommand routes it to
			// verification. For example, with PayMax 1000, no verification and an input of 1500,
			// the message is shown and the input is cleared.
			if (!ModuleContext.ClientServiceManager.CanBeVerified && service.Service.PayMax.HasValue && base.ClientService.UserMoneyInput.GetValueOrDefault() > service.Service.PayMax.Value && base.ClientService.UserMoneyInput.HasValue)
			{
				UIDispatcher.ShowMessageBox(new MessageBoxLimitExceeded(), 5);
				base.ClientService.UserMoneyInput = null;
			}
			// The grid is recalculated on every change, including right after an amount is
			// rejected.
			ComissionGrid.Update();
		}

		private void ExecuteNextCommand(object obj)
		{
			ServiceInfo service = base.ClientService.Service;
			// Here nothing is stored and _savedValue stays false, so unloading for verification
			// resets the amount.
			if (service.Service.PayMax.HasValue && base.ClientService.UserMoneyInput.GetValueOrDefault() > service.Service.PayMax.Value && base.ClientService.UserMoneyInput.HasValue && ModuleContext.ClientServiceManager.CanBeVerified)
			{
				Commands.WindowCommands.LoadStartVerificationPage.Execute(null);
				return;
			}
			base.ClientService["DoNotCloseKioskLock"] = true.ToString();
			if (base.ClientService.UserMoneyInput.HasValue)
			{
				BaseContentControl.Logger.Info(string.Format("Введення суми: {0:N2}, Комісія: {1:N2}, Разом : {2:N2}", base.ClientService.UserMoneyInput.Value, base.ClientService.Commission, base.ClientService.PaySumWithCommission));
			}
			_savedValue = true;
			// Both branches set UserMoneyCash to PaySumWithCommission. Only payment methods whose
			// type is not the terminal also get TotalCashSum.
			if (base.ClientService.UserMoneyInput.HasValue && base.ClientService.PaymentMethod.PayMethodType() != PaymentMethodTypes.PaymentTerminal.GetId())
			{
				decimal sum = base.ClientService.TotalCashSum = base.ClientService.PaySumWithCommission;
				base.ClientService.UserMoneyCash = sum;
			}
			else if (base.ClientService.UserMoneyInput.HasValue)
			{
				base.ClientService.UserMoneyCash = base.ClientService.PaySumWithCommission;
			}
			IServiceVariableProxy userVariables = ClientServiceContext.UserVariables;
			// pay_sum gets the amount without commission, or 0 when nothing was entered.
			userVariables["pay_sum"] = base.ClientServiceManager.CurrentItem.UserMoneyInput.GetValueOrDefault();
			// DontSetFixedPrice works once: if it is present, IsFixedPrice is left unchanged and
			// the variable is removed, so the next commit sets the flag again.
			if (!base.ClientServiceManager.GlobalVariables.HasVariable("DontSetFixedPrice"))
			{
				base.ClientServiceManager.CurrentItem.IsFixedPrice = base.ClientServiceManager.CurrentItem.UserMoneyCash.HasValue;
			}
			else
			{
				base.ClientServiceManager.GlobalVariables.RemoveVariable("DontSetFixedPrice");
			}
			IClientService currentItem = base.ClientServiceManager.CurrentItem;
			CommissionProcessorBase commissionProcessor;
			// A fixed price uses the VAT processor, and anything else uses the standard one.
			if (!base.ClientServiceManager.CurrentItem.IsFixedPrice)
			{
				commissionProcessor = new CommissionProcessorStandart();
			}
			else
			{
				commissionProcessor = new CommissionProcessorVat();
			}
			currentItem.CommissionProcessor = commissionProcessor;
			// A caller-supplied NextAction replaces the default requisites validation.
			if (NextAction != null)
			{
				NextAction?.Invoke(obj);
			}
			else
			{
				RequisitesValidator.BeginValidate();
			}
		}

		private bool CanExecuteNextCommand(object obj)
		{
			// A null input counts as 0. Example with PayMin 10 and
			// VerificationMaxPossibleCashWithoutComission 500: 300 is allowed, 800 is allowed only
			// if verification is possible, and 5 is never allowed.
			decimal num = base.ClientService.UserMoneyInput.GetValueOrDefault();
			if (num <= base.ClientService.VerificationMaxPossibleCashWithoutComission && num >= base.ClientService.Service.Service.PayMin)
			{
				return true;
			}
			if (ModuleContext.ClientServiceManager.CanBeVerified && num >= base.ClientService.VerificationMaxPossibleCashWithoutComission)
			{
				return num >= base.ClientService.Service.Service.PayMin;
			}
			return false;
		}

		/// <summary>
		/// Only while this page is still current, the committed state is undone and _savedValue is
		/// cleared, so a later unload wipes the amount.
		/// </summary>
		protected override void ValidationFailed(Garvifen.BusinessObjects.Validation.ValidationParam parameters)
		{
			base.ValidationFailed(parameters);
			if (UIDispatcher.CurrentPage == "MultiplyServices/ServiceAmountEnter")
			{
				base.ClientServiceManager.CurrentItem.IsFixedPrice = false;
				base.ClientServiceManager.CurrentItem.UserMoneyCash = null;
				_savedValue = false;
			}
		}
	}
}
