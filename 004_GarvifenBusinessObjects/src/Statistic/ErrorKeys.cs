namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// Object ids of the Errors statistic type.
    /// </summary>
    public enum ErrorKeys
    {
        ErrorBill = 1
    }
}
