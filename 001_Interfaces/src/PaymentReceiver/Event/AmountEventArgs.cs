using Interfaces.ClientService;

using System;

namespace Interfaces.PaymentReceiver.Event
{
	public class AmountEventArgs: EventArgs
	{
		/// <summary>
		/// Services stays null when omitted, so handlers check it before use.
		/// </summary>
		public AmountEventArgs(decimal amount, IClientService[] services = null)
		{
			Amount = amount;
			Services = services;
		}

		public decimal Amount { get; }

		public IClientService[] Services { get; }
	}
}
