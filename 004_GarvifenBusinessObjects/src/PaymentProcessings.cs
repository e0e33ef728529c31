namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Ways a non-cash payment is processed, by the pay method id they run under.
    /// </summary>
    public enum PaymentProcessings
    {
        /// <summary>The NBU QR payment: the client picks a bank and pays in its app.</summary>
        ByQrNbu = Payments.PaymentMethod.NbuQrCode
    }
}
