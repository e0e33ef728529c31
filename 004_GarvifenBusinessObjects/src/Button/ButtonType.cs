namespace Garvifen.BusinessObjects.Button
{
    /// <summary>
    /// A kind of menu button known to the server (GetButtonsType).
    /// </summary>
    public class ButtonType
    {
    }
}
