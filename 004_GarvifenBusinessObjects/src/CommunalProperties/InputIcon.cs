/*
 * Icon choices for an input field; None is 0, the default.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum InputIcon
    {
        None = 0,
        Tag = 1,
        GreenTag = 2,
        Person = 3,
        Number = 4,
        Cash = 5
    }
}
