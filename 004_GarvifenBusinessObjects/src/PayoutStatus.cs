namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Status code a payout is stored with while bills are given out.
    /// </summary>
    public enum PayoutStatus
    {
        IsInProcess = 1,
        IsCompleted = 2,
        IsAborted = 3
    }
}
