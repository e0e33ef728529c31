namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// Text the page only shows; it goes back to the server unchanged.
    /// </summary>
    public class InfoProperty : Property
    {
    }
}
