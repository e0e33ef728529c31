namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A date of birth entered as day, month and year; Value holds it as "dd.MM.yyyy".
    /// </summary>
    public class BirthDateProperty : Property
    {
    }
}
