namespace Dispatcher.Xaml.DocumentShare.Data
{
    /// <summary>
    /// The identity document the client enters: the booklet passport or the ID card.
    /// </summary>
    public enum PassportType
    {
        Passport,
        IdCard
    }
}
