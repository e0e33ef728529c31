namespace Utilities
{
    /// <summary>
    /// The client behaviour statistics session in progress.
    /// </summary>
    public static class CurrentStatisticsSession
    {
        public static long Id { get; set; }
    }
}
