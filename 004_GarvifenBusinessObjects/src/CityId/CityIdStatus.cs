namespace Garvifen.BusinessObjects.CityId
{
    /// <summary>
    /// Статусы кошелька CityApp
    /// </summary>
    public enum CityIdStatus
    {
        /// <summary>
        /// Values are implicit: 0, 1 and 2. The matching texts live in Uids.CityIdStatusDefault,
        /// CityIdStatusSilver and CityIdStatusGold.
        /// </summary>
        Default,
        Silver,
        Gold,
        NotDefined = -1
    }
}
