namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A period of two dates. It is stored as "begin-end", e.g. "01.03.2021-31.03.2021".
    /// </summary>
    public class PeriodProperty : Property
    {
        public DateProperty Begin { get; set; }
        public DateProperty End { get; set; }

        public override string SerializeValue()
        {
            return $"{Begin?.Value}-{End?.Value}";
        }
    }
}
