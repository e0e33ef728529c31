using System.Windows;
using System.Windows.Controls;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Controls.PaymentMethodButtons
{
	/// <summary>
	/// Tile of one payment method on the payment-method screen. The tiles of a screen form one
	/// choice: checking one unchecks the others, and the page takes the method from the checked
	/// tile (its Checked event bubbles up).
	/// </summary>
	public class PaymentMethodButton : RadioButton
	{
		public static readonly DependencyProperty PaymentMethodProperty =
			DependencyProperty.Register("PaymentMethod", typeof(PaymentMethod), typeof(PaymentMethodButton), new PropertyMetadata(default(PaymentMethod)));

		static PaymentMethodButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PaymentMethodButton), new FrameworkPropertyMetadata(typeof(PaymentMethodButton)));
		}

		public PaymentMethodButton()
		{
			GroupName = "PaymentMethods";
		}

		public PaymentMethod PaymentMethod
		{
			get { return (PaymentMethod)GetValue(PaymentMethodProperty); }
			set { SetValue(PaymentMethodProperty, value); }
		}

		public int PaymentMethodId => PaymentMethod.GetId();
	}
}
