/*
 * A button that keeps IsAmountEntered in step with MoneyInput and IsRest: it is true when IsRest
 * is set or a positive amount is entered. EnterSumRequired is a plain property with no rule
 * attached.
 */
using Dispatcher.Controls.Base;
using System.Windows;

namespace Dispatcher.Controls.Buttons
{
	public class UserMoneyInputButton : BaseButton
	{
		/// <summary>
		/// Nullable so that no amount at all is told apart from zero; defaults to null.
		/// </summary>
		public static readonly DependencyProperty MoneyInputProperty =
			DependencyProperty.Register("MoneyInput", typeof(decimal?), typeof(UserMoneyInputButton),
				new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty IsRestProperty =
			DependencyProperty.Register("IsRest", typeof(bool), typeof(UserMoneyInputButton),
				new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty EnterSumRequiredProperty =
			DependencyProperty.Register("EnterSumRequired", typeof(bool), typeof(UserMoneyInputButton),
				new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty IsAmountEnteredProperty =
			DependencyProperty.Register("IsAmountEntered", typeof(bool), typeof(UserMoneyInputButton),
				new PropertyMetadata(false, PropertyChangedCallback));

		static UserMoneyInputButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(UserMoneyInputButton),
				new FrameworkPropertyMetadata(typeof(UserMoneyInputButton)));
		}

		public decimal? MoneyInput
		{
			get { return (decimal?)GetValue(MoneyInputProperty); }
			set { SetValue(MoneyInputProperty, value); }
		}

		public bool IsRest
		{
			get { return (bool)GetValue(IsRestProperty); }
			set { SetValue(IsRestProperty, value); }
		}

		public bool EnterSumRequired
		{
			get { return (bool)GetValue(EnterSumRequiredProperty); }
			set { SetValue(EnterSumRequiredProperty, value); }
		}

		public bool IsAmountEntered
		{
			get { return (bool)GetValue(IsAmountEnteredProperty); }
			set { SetValue(IsAmountEnteredProperty, value); }
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs property)
		{
			// Recomputed when either input changes, then passed on to the base: MoneyInput null or
			// 0 with IsRest false gives false, 0.01 gives true, and IsRest true gives true
			// whatever the amount. Negative amounts count as not entered.
			if (property.Property == MoneyInputProperty || property.Property == IsRestProperty)
			{
				IsAmountEntered = IsRest || ((MoneyInput != null) && (MoneyInput.Value > 0));
			}

			base.OnPropertyUpdated(property);
		}
	}
}
