namespace Garvifen.BusinessObjects.Commands
{
    /// <summary>
    /// One command to queue for the kiosk (SendKioskCommand).
    /// </summary>
    public class KioskCommandArgs
    {
        public int CommandId { get; set; }
    }
}
