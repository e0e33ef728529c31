using Interfaces.ClientService;

using System;

namespace Interfaces.PaymentReceiver.Event
{
	public class PayoutAmountEventArgs: EventArgs
	{
		public decimal Amount { get; private set; }

		public IClientService ClientService { get; private set; }

		public PayoutAmountEventArgs(decimal amount, IClientService clientService)
		{
			Amount = amount;
			ClientService = clientService;
		}
	}
}
