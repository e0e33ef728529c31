/*
 * Maps a payment method id, through its PayMethodType, to a new router. Welvito card, QR and POS
 * types get their own routers, CityQr and Witpay share the QR router, and every other type gets
 * the cash router.
 */
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers.Router
{
    internal static class RouterFactory
    {
        public static IPaymentMethodNavigationRouter GetRouter(int paymentMethod)
        {
            switch (paymentMethod.PayMethodType())
            {
                case PayMethodType.WelvitoCard:
                    return new WelvitoCardNavigationRouter();
                case PayMethodType.CityQr:
                case PayMethodType.Witpay:
                    return new City24QrNavigationRouter();
                case PayMethodType.Pos:
                    return new PosNavigationRouter();
                default:
                    return new CashNavigationRouter();
            }

        }
    }
}
