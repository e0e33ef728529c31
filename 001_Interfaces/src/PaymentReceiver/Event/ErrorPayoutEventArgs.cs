using Interfaces.CashValidator.Enums;

using System;

namespace Interfaces.PaymentReceiver.Event
{
	public class ErrorPayoutEventArgs : EventArgs
	{
		private readonly decimal                _sum;
		private readonly ValidatorCurrency     _validatorCurrency;

		/// <summary>
		/// Sum is stored exactly as given; its sign is not checked.
		/// </summary>
		public ErrorPayoutEventArgs(decimal sum, ValidatorCurrency validatorCurrency)
		{
			_sum = sum;
			_validatorCurrency = validatorCurrency;
		}

		/// <summary>
		/// Without a currency argument the payout is reported in UAH.
		/// </summary>
		public ErrorPayoutEventArgs(decimal sum)
		{
			_sum = sum;
			_validatorCurrency = ValidatorCurrency.UAH;
		}

		public decimal Sum => _sum;

		public ValidatorCurrency ValidatorCurrency => _validatorCurrency;
	}
}
