namespace Dispatcher.Commands
{
    /// <summary>
    /// Which copy of a receipt is printed.
    /// </summary>
    public enum CheckType
    {
        /// <summary>The receipt printed when the payment is made.</summary>
        Original,
        /// <summary>A copy of a receipt printed before.</summary>
        Duplicate,
        /// <summary>The first receipt asked for later (none was printed with the payment).</summary>
        First,
        /// <summary>The receipt of one payment.</summary>
        Single,
        /// <summary>The receipt of the main payment of a batch.</summary>
        Primary
    }
}
