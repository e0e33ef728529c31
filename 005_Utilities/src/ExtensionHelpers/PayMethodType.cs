using Garvifen.BusinessObjects.Payments;

namespace Utilities.ExtensionHelpers
{
    /// <summary>
    /// Payment method type ids (what PayMethodType() gives) as constants, for switches on them.
    /// </summary>
    public static class PayMethodType
    {
        public const int Pos = (int)PaymentMethodTypes.Pos;

        public const int WelvitoCard = (int)PaymentMethodTypes.WelvitoCard;

        public const int CityQr = (int)PaymentMethodTypes.CityQr;

        public const int Witpay = (int)PaymentMethodTypes.Witpay;
    }
}
