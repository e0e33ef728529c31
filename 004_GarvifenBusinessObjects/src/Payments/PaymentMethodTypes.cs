namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Types of payment methods (PAYMENT_METHOD_TYPES.pay_method_type_id); GetId gives the stored
    /// id. POS is the same type as Pos.
    /// </summary>
    public enum PaymentMethodTypes
    {
        Cash = 1,
        Pos,
        POS = Pos,
        PosTerminal,
        POSPayment,
        PaymentTerminal,
        InformationTerminal,
        BankCard,
        Card,
        CardReader,
        ManualEntry,
        UniSbCardNumber,
        SrvCard,
        SrvP2P,
        Qiwi,
        Service,
        WelvitoCard,
        CityQr,
        Witpay
    }
}
