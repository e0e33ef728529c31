namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// A closed kiosk lock still to be sent (KIOSK_LOCKS row).
    /// </summary>
    public class KioskLosk
    {
        public long kioskLockId { get; set; }

        public string kioskLockValue { get; set; }
    }
}
