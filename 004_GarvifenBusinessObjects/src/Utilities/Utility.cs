namespace Garvifen.BusinessObjects.Utilities
{
    /// <summary>
    /// A utility (communal) account line of the counters list. The list of them is kept in the
    /// client's variables under the full name of List&lt;Utility&gt;; the payment desk pages only ask
    /// whether it is there.
    /// </summary>
    public class Utility
    {
    }
}
