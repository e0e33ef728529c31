using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A value picked from the list the server sent; Value holds the picked item's Val.
    /// </summary>
    public class SelectProperty : Property
    {
        public string HeaderDescription { get; set; }
        public List<LiveValue> ItemsList { get; set; }
    }
}
