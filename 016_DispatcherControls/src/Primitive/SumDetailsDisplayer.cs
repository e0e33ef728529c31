/*
 * A templated control that carries the figures of a payment for display: input money, commission
 * and total as decimals, a flag for showing the commission, and an optional alert text. Each
 * property passes changes to the base class's PropertyChangedCallback. The class computes nothing
 * itself: TotalSum is not derived here from InputMoneySum and CommissionSum, so whoever sets the
 * values must keep them consistent.
 */
using System.Windows;

using Dispatcher.Controls.Base;

using Interfaces.ClientService;

using Utilities;

namespace Dispatcher.Controls.Primitive
{
	public class SumDetailsDisplayer : BaseControl
	{
		static SumDetailsDisplayer()
		{
			// All three sums default to 0m. The metadata default must be a decimal literal to
			// match the registered type.
			InputMoneySumProperty = DependencyProperty.Register(
				"InputMoneySum",
				typeof(decimal),
				typeof(SumDetailsDisplayer),
				new PropertyMetadata(0m, PropertyChangedCallback)
				);

			CommissionSumProperty = DependencyProperty.Register(
				"CommissionSum",
				typeof(decimal),
				typeof(SumDetailsDisplayer),
				new PropertyMetadata(0m, PropertyChangedCallback)
				);

			TotalSumProperty = DependencyProperty.Register(
				"TotalSum",
				typeof(decimal),
				typeof(SumDetailsDisplayer),
				new PropertyMetadata(0m, PropertyChangedCallback)
				);

			// The commission is shown by default; setting false leaves CommissionSum set but lets
			// the style hide it.
			ShowCommissionSumProperty = DependencyProperty.Register(
				"ShowCommissionSum",
				typeof(bool),
				typeof(SumDetailsDisplayer),
				new PropertyMetadata(true, PropertyChangedCallback)
				);

			// A null default means there is no alert until one is assigned.
			AmountAlertProperty = DependencyProperty.Register(
				"AmountAlert",
				typeof(string),
				typeof(SumDetailsDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(SumDetailsDisplayer), new FrameworkPropertyMetadata(typeof(SumDetailsDisplayer)));
		}

		public decimal InputMoneySum
		{
			get { return (decimal)GetValue(InputMoneySumProperty); }
			set { SetValue(InputMoneySumProperty, value); }
		}

		public decimal CommissionSum
		{
			get { return (decimal)GetValue(CommissionSumProperty); }
			set { SetValue(CommissionSumProperty, value); }
		}

		public decimal TotalSum
		{
			get { return (decimal)GetValue(TotalSumProperty); }
			set { SetValue(TotalSumProperty, value); }
		}

		public bool ShowCommissionSum
		{
			get { return (bool)GetValue(ShowCommissionSumProperty); }
			set { SetValue(ShowCommissionSumProperty, value); }
		}

		public string AmountAlert
		{
			get { return (string) GetValue(AmountAlertProperty); }
			set { SetValue(AmountAlertProperty, value); }
		}

		private readonly IClientServiceManager _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();

		public static readonly DependencyProperty InputMoneySumProperty;

		public static readonly DependencyProperty CommissionSumProperty;

		public static readonly DependencyProperty TotalSumProperty;

		public static readonly DependencyProperty ShowCommissionSumProperty;

		public static readonly DependencyProperty AmountAlertProperty;
	}
}
