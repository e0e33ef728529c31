namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// A kiosk as the server describes it (GetKioskInfo, GetKioskListForSite); the kiosk passes
    /// it on as it is.
    /// </summary>
    public class Kiosk
    {
    }
}
