namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A sum; Value holds it with a point as the decimal separator (e.g. "120.50").
    /// </summary>
    public class NumberProperty : Property
    {
        public decimal? MaxSum { get; set; }
        public decimal? MinSum { get; set; }
    }
}
