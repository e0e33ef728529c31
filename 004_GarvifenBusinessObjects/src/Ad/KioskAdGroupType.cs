namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// Типы параметров конкретного Киоска, по которым фильтруются рекламные слайды
    /// </summary>
    public enum KioskAdGroupType
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value matches no member.
        /// </summary>
        Region = 1,
        Dealer = 2,
        Terminal = 3,
        Service = 4,
        ServiceCategory = 5,
        FinSystem = 6
    }
}
