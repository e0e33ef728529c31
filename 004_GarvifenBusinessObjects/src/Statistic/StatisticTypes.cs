namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// Kind of a counter the statistic accounter adds to.
    /// </summary>
    public enum StatisticTypes
    {
        CountClick,
        AggregatorClick,
        PaymentCount,
        ValidationSeansCount,
        Nominal,
        Errors,
        DebugToConsole
    }
}
