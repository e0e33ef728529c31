using System.Windows;

namespace Dispatcher.Controls.PaymentMethodButtons
{
	/// <summary>
	/// Tile of payment in cash; its look comes from the skin's style for this type.
	/// </summary>
	public class CashPaymentMethodButton : PaymentMethodButton
	{
		static CashPaymentMethodButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CashPaymentMethodButton), new FrameworkPropertyMetadata(typeof(CashPaymentMethodButton)));
		}
	}
}
