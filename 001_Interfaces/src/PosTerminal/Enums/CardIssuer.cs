/*
 * Internal issuer list, visible only inside this assembly: Visa, MasterCard, Other.
 */
namespace Interfaces.PosTerminal.Enums
{
    internal enum CardIssuer
    {
        Visa,
        MasterCard,
        Other
    }
}
