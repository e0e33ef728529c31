namespace Garvifen.BusinessObjects.Statistic
{
    public enum ServiceStatisticType
    {
        /// <summary>
        /// Values are implicitly 0 to 9, so reordering or inserting shifts stored numbers.
        /// </summary>
        None,
        MainPanel,
        TopPanel,
        MainButtons,
        TopButtons,
        Categories,
        LastPaymentId,
        ConnectionError,
        ConnectionProtocolError,
        UnknownError
    }
}
