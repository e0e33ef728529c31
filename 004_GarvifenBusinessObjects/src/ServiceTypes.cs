namespace Garvifen.BusinessObjects
{
    public enum ServiceTypes
    {
        /// <summary>
        /// Values 6 to 10 are unused, and KioskApi is 11.
        /// </summary>
        Events = 1,
        Payments = 2,
        Terminal = 3,
        Updates = 4,
        BNC = 5,
        /// <summary>
        /// Подключения к API киоска (arrow c#, winvent, квитанции)
        /// </summary>
        KioskApi = 11,
        MainKioskApi = KioskApi
    }
}
