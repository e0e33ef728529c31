using Interfaces.ClientService;

using System;

namespace Interfaces.PaymentReceiver.Event
{
	public class PayoutAmountEventArgs: EventArgs
	{
		private decimal Amount { get; set; }

		private IClientService ClientService { get; set; }

		public PayoutAmountEventArgs(decimal amount, IClientService clientService)
		{
			Amount = amount;
			ClientService = clientService;
		}
	}
}
