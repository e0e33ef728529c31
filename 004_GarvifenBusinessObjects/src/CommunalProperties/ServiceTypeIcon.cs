/*
 * Service kind icons; Unknown is an alias of None, so both are 0 and compare equal.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum ServiceTypeIcon
    {
        None = 0,
        Electricity = 1,
        Garbage = 2,
        Gas = 3,
        Heating = 4,
        Home = 5,
        Internet = 6,
        WaterSupply = 7,
        Unknown = None
    }
}
