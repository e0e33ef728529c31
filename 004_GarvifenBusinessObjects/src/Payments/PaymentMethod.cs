namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Способ оплаты. Идентификатор способа (pay_method_id) - значение элемента.
    /// Pos, Qr2Nbu, City24Qr, Zalletia, MonoQrAcquiring and WelvitoQrNew are the names the
    /// payment-method tiles use for Card, NbuQrCode, City24QrCode, ZalletiaIdQrCode,
    /// MonobankQrCode and Welvito.
    /// </summary>
    public enum PaymentMethod
    {
        Undefined = 0,
        Unknown = Undefined,
        Cash = 1,
        Terminal = Cash,
        CashOnly = 2,
        Card = 3,
        Pos = Card,
        PaymentTerminal = 5,
        POSTerminalVeriFone = 6,
        POSTerminalMT830 = 7,
        POSTerminalEVM = 8,
        DirectPayment = 9,
        Common = 10,
        BankTransfer = 11,
        Ecommerce = 12,
        ApplePay = 13,
        Sim = 14,
        Payment_NCP = 15,
        PhoneLessTransfer = 16,
        NbuQrCode = 17,
        Qr2Nbu = NbuQrCode,
        NStandardQr = 19,
        City24QrCode = 20,
        City24Qr = City24QrCode,
        ZalletiaIdQrCode = 22,
        Zalletia = ZalletiaIdQrCode,
        ZalletiaOuterPage = 24,
        MonobankQrCode = 25,
        MonoQrAcquiring = MonobankQrCode,
        MonoPayQrAcquiring = 27,
        MonoPayQrCashout = 28,
        MonoqrKeypad = 29,
        Welvito = 30,
        WelvitoQrNew = Welvito
    }
}
