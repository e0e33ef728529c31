namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A yes/no answer; Value holds "true" or "false".
    /// </summary>
    public class LogicalProperty : Property
    {
    }
}
