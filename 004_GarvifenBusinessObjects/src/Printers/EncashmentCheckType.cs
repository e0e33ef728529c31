namespace Garvifen.BusinessObjects.Printers
{
    /// <summary>
    /// Вид инкассационного чека: Standart selects the default provider, any other the Norvilia one.
    /// </summary>
    public enum EncashmentCheckType
    {
        Standart,
        Norvilia
    }
}
