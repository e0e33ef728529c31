/*
 * Dealer kinds; only 0 and 3 are defined, so 1 and 2 match no member.
 */
namespace Garvifen.BusinessObjects.Enums
{
    public enum DealerType
    {
        Deafult = 0,
        Fop2 = 3
    }
}
