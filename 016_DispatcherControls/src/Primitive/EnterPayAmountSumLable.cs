/*
 * Carries two flags for its default style, IsSumEntered and EnterSumRequired, both false by
 * default. Unlike most controls here, these properties are registered without the base
 * PropertyChangedCallback, so their changes are not passed to it.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class EnterPayAmountSumLable : BaseControl
	{
		#region Construction/destruction

		static EnterPayAmountSumLable()
		{
			IsSumEnteredProperty = DependencyProperty.Register("IsSumEntered", typeof(bool),
				typeof(EnterPayAmountSumLable), new PropertyMetadata(default(bool)));
			EnterSumRequiredProperty = DependencyProperty.Register("EnterSumRequired", typeof(bool),
				typeof(EnterPayAmountSumLable), new PropertyMetadata(default(bool)));

			// Makes WPF use the theme style keyed to this type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EnterPayAmountSumLable), new FrameworkPropertyMetadata(typeof(EnterPayAmountSumLable)));
		}

		#endregion

		#region Свойства

		#region IsSumEntered

		public static readonly DependencyProperty IsSumEnteredProperty;

		/// <summary>
		/// Set from outside; nothing in this class reads or writes it.
		/// </summary>
		public bool IsSumEntered
		{
			get { return (bool) GetValue(IsSumEnteredProperty); }
			set { SetValue(IsSumEnteredProperty, value); }
		}

		#endregion

		#region EnterSumRequired

		public static readonly DependencyProperty EnterSumRequiredProperty;

		/// <summary>
		/// Необходимо ли вводить сумму
		/// </summary>
		public bool EnterSumRequired
		{
			get { return (bool)GetValue(EnterSumRequiredProperty); }
			set { SetValue(EnterSumRequiredProperty, value); }
		}

		#endregion

		#endregion
	}
}
