/*
 * Icon choices for payer information; None is 0, the default.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum PayerInfoIcon
    {
        None = 0,
        Person = 1,
        GeoTag = 2
    }
}
