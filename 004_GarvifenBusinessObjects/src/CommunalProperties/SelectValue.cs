namespace Garvifen.BusinessObjects.CommunalProperties
{
    /// <summary>
    /// One value of a list the client picks from on a communal page (a street, a house, an
    /// account...).
    /// </summary>
    public class SelectValue
    {
        /// <summary>The requisite the value is picked for.</summary>
        public string SelectValueKey { get; set; }

        /// <summary>The value's id, sent back to the server.</summary>
        public string Key { get; set; }

        /// <summary>The value as the client sees it.</summary>
        public string Value { get; set; }
    }
}
