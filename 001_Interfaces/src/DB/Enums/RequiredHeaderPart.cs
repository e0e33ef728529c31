namespace Interfaces.DB.Enums
{
    /// <summary>
    /// Kiosk properties that make up the header of the payment details; each name is a property
    /// key, and while one is missing the kiosk properties are downloaded again.
    /// </summary>
    public enum RequiredHeaderPart
    {
        Address,
        InfoHeaderForEncashCheck,
        InfoFooterForEncashCheck
    }
}
