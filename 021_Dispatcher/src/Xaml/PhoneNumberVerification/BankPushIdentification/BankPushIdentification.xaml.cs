/*
 * Builds a push poller for the bank named by the client service variable
 * "use_push_client_identification" and starts the page's countdown control. When the countdown
 * ends, the dispatcher's timer is restarted. On unload the countdown is stopped, both handlers are
 * detached and the poller is disposed, so nothing keeps firing after the page is gone.
 */
using System;
using System.Linq;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;
using Utilities.ExtensionHelpers;
using PaymentModules;

namespace Dispatcher.Xaml.PhoneNumberVerification.BankPushIdentification
{
	/// <summary>
	/// Interaction logic for BankPushIdentification.xaml
	/// </summary>
	public partial class BankPushIdentification
	{
		public BankPushIdentification()
		{
			InitializeComponent();

			var bank = ClientService.Variables.ValueFor<string>("use_push_client_identification");

			PushPoller = new BankPushPoller(
				bank, PushPollingInterval, ModuleContext.ConnectionManager.PollerServices);

			Unloaded += BankPushIdentificationUnloaded;
			TimerControl.Timeout += TimerControlTimeout;
			TimerControl.Start();
		}

		private void TimerControlTimeout(object sender, EventArgs e)
		{
			UIDispatcher.StartTimer();
		}

		private void BankPushIdentificationUnloaded(object sender, RoutedEventArgs e)
		{
			TimerControl.Stop();
			TimerControl.Timeout -= TimerControlTimeout;
			Unloaded -= BankPushIdentificationUnloaded;
			PushPoller?.Dispose();
		}
	}

	/// <summary>
	/// Supplies the request the base poller sends: the current item's pay id, the pay ids of all
	/// client services, and the bank name given at construction.
	/// </summary>
	public class BankPushPoller : BasePushPoller<BankPushRequest, BankPushResponse>
	{
		private string _bank;

		public BankPushPoller(string bank, int interval, 
			Interfaces.Network.Clients.IPollerService<BankPushRequest, BankPushResponse> pollerService)
				:base(interval, pollerService)
		{
			_bank = bank;
		}

		protected override BankPushRequest GetPushRequest()
		{
			var request = new BankPushRequest();

			request.PayId = ClientServiceManager.CurrentItem.GetPayId();
			request.PayIds = ClientServiceManager.ClientServices.Select(x => x.GetPayId());
			request.Bank = _bank;

			return request;
		}
	}
}
