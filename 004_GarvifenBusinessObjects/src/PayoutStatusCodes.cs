namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Состояние выплаты по услуге.
    /// </summary>
    public enum PayoutStatusCodes
    {
        NotInitialized = 0,
        Initialized = 1,
        Completed = 2,
        Error = 3
    }
}
