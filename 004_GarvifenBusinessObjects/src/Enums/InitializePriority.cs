namespace Garvifen.BusinessObjects.Enums
{
    public enum InitializePriority
    {
        /// <summary>
        /// In ascending order, Ui (-1) comes before Critical, and Last (1000) comes after None
        /// (999).
        /// </summary>
        Ui = -1,
        Critical = 0,
        Major = 1,
        High = 2,
        Normal = 3,
        Low = 4,
        Minor = 5,
        None = 999,
        Last = 1000,
        Asap = Critical,
        FIRST = Critical,
        HighAvailability = High,
        Other = Normal,
        EndUsePriority = Last,
        /// <summary>
        /// No priority: initialized one by one after all prioritized modules.
        /// </summary>
        NotDefined = None
    }
}
