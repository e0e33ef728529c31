/*
 * Account kinds; Current is 0, so it is the default value.
 */
namespace Garvifen.BusinessObjects.BncObjects
{
    public enum AccountType
    {
        Current = 0,
        Card = 1,
        Saving = 2,
        Deposit = 3
    }
}
