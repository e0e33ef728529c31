/*
 * Text alignment values 0, 1, 2; Left, Center and Right alias them.
 */
namespace Interfaces.Printers.Enum
{
    public enum AlignType
    {
        AlignTypeLeft,
        AlignTypeCenter,
        AlignTypeRight,
        Left = AlignTypeLeft,
        Center = AlignTypeCenter,
        Right = AlignTypeRight
    }
}
