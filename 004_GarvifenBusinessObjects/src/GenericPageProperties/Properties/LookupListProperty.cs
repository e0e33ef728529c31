using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A value looked up while it is typed: the typed text goes to the server as a filter and the
    /// client picks from the values it returns.
    /// </summary>
    public class LookupListProperty : SimpleProperty
    {
        public string HeaderDescription { get; set; }
        public List<LiveValue> ItemsList { get; set; }
    }
}
