using System;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A date; Value holds it as "dd.MM.yyyy".
    /// </summary>
    public class DateProperty : Property
    {
        public DateTime? MaxDate { get; set; }
        public DateTime? MinDate { get; set; }
    }
}
