/*
 * Holds a commission amount and keeps IsFreeCommission in step with it: each change of Commission
 * sets IsFreeCommission to whether the amount is zero. The two defaults agree, 0 and true.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class CommissionBoxDisplayer : BaseControl
	{
		#region Создание. Жизнь. Смерть.

		static CommissionBoxDisplayer()
		{
			CommissionProperty = DependencyProperty.Register("Commission", typeof(decimal),
				typeof(CommissionBoxDisplayer), new PropertyMetadata(0m, PropertyChangedCallback));

			IsFreeCommissionProperty = DependencyProperty.Register("IsFreeCommission", typeof(bool),
				typeof(CommissionBoxDisplayer), new PropertyMetadata(true, PropertyChangedCallback));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(CommissionBoxDisplayer), new FrameworkPropertyMetadata(typeof(CommissionBoxDisplayer)));
		}

		#endregion

		#region Свойства

		#region Commission

		public static readonly DependencyProperty CommissionProperty;

		/// <summary>
		/// Заданная комиссия для оплаты
		/// </summary>
		public decimal Commission
		{
			get { return (decimal)GetValue(CommissionProperty); }
			set { SetValue(CommissionProperty, value); }
		}

		#endregion

		#region IsFreeCommission

		public static readonly DependencyProperty IsFreeCommissionProperty;

		public bool IsFreeCommission
		{
			get { return (bool)GetValue(IsFreeCommissionProperty); }
			set { SetValue(IsFreeCommissionProperty, value); }
		}

		#endregion

		#endregion

		#region Методы

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs e)
		{
			// Matched by property name; decimal equality ignores scale, so 0.00m also counts as
			// free. A value set directly on IsFreeCommission lasts only until Commission next
			// changes.
			if (e.Property.Name == "Commission")
				IsFreeCommission = Commission == 0m;

			// The base handling runs for every property, including Commission.
			base.OnPropertyUpdated(e);
		}

		#endregion
	}
}
