/*
 * A MoneyInput that adds two flags, IsActive and IsIntegerInput, both false by default. They are
 * registered without a change callback, so setting them runs no code in this class; their effect
 * depends on how other code or the style reads them.
 */
using System.Windows;
using Dispatcher.Controls.Inputs;

namespace Dispatcher.Controls.Primitive
{
	/// <summary>
	/// Контрол для ввода суммы по счетчику
	/// </summary>
	public class CounterInput : MoneyInput
	{
		#region Создание. Жизнь. Смерть.

		static CounterInput()
		{
			// This IsActive is registered with CounterInput as its owner type, separate from
			// CounterCard's property of the same name.
			IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(CounterInput),
				new PropertyMetadata(default(bool)));

			IsIntegerInputProperty = DependencyProperty.Register("IsIntegerInput", typeof (bool), typeof (CounterInput),
				new PropertyMetadata(default(bool)));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(CounterInput), new FrameworkPropertyMetadata(typeof(CounterInput)));
		}

		#endregion

		#region Свойства

		#region IsActive

		public static readonly DependencyProperty IsActiveProperty;

		/// <summary>
		/// Сущность активна для ввода
		/// </summary>
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		#endregion
		
		#region IsIntegerInput

		public static readonly DependencyProperty IsIntegerInputProperty;

		public bool IsIntegerInput
		{
			get { return (bool)GetValue(IsIntegerInputProperty); }
			set { SetValue(IsIntegerInputProperty, value); }
		}

		#endregion

		#endregion
	}
}
