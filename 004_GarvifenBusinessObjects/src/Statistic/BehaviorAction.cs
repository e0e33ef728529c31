namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// A client action recorded in the client behaviour statistics.
    /// </summary>
    public enum BehaviorAction
    {
        StackedDenom
    }
}
