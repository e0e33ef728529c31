using System.Collections.Generic;

namespace Garvifen.BusinessObjects.DataKeys
{
    /// <summary>
    /// Screen texts a service may override: text key -> name of the service variable holding the
    /// text. No screen of this program declares an overridable text yet.
    /// </summary>
    public static class OverrideUiTextKeys
    {
        public static readonly IReadOnlyDictionary<string, string> OverridableDataKeys = new Dictionary<string, string>();
    }
}
