using System;

namespace Interfaces.PaymentReceiver.Event
{
	public class NominalEventArgs: EventArgs
	{
		/// <summary>
		/// Set once here; the private setter keeps it fixed for every handler.
		/// </summary>
		public NominalEventArgs(int nominal)
		{
			Nominal = nominal;
		}

		public int Nominal { get; private set; }
	}
}
