namespace Garvifen.BusinessObjects.Files
{
    /// <summary>
    /// The kiosk's configuration file sent to the server (SendKioskConfig).
    /// </summary>
    public class ConfigFile
    {
    }
}
