namespace Utilities
{
    /// <summary>
    /// How CardNumberRestrictions.IsAllowed checks a card number. Normal is Full under the name
    /// the card entry page uses.
    /// </summary>
    public enum CardRestrictionsCheckMode
    {
        Full,
        SkipCardBins,
        SkipAll,
        Normal = Full
    }
}
