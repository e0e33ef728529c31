namespace Garvifen.BusinessObjects.Map
{
    public class KioskMap
    {
    }
}
