namespace AuthorizeLocker
{
    /// <summary>
    /// How service engineers may sign in to the service menu with a bank card.
    /// </summary>
    public interface IServiceCardSettings
    {
        bool CardLoginDisabled { get; }

        bool RequirePin { get; }

        /// <summary>
        /// Whether wallet tokens (a phone instead of the plastic card) may be registered and used.
        /// </summary>
        bool AllowTokens { get; }
    }
}
