namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Number keyboard for a phone input (IPhoneInput): the view and the rules of NumberPad, so
    /// Next is allowed once the number fills the input's mask.
    /// </summary>
    public class PhoneNumberKeyboard : NumberPad
    {
    }
}
