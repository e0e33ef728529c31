using Interfaces.Printers.Enum;

namespace Printers.Other
{
    /// <summary>
    /// Reads the attribute values of a receipt template's font tag.
    /// </summary>
    public static class PropertiesConverter
    {
        /// <summary>
        /// A font number, or the letter of the printer font: "A" is 0, "B" is 1. Anything else is 0.
        /// </summary>
        public static int ToFont(string value)
        {
            int font;
            if (int.TryParse(value, out font))
                return font;
            return string.Equals(value, "B", System.StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        }

        /// <summary>
        /// "center" and "right" in any case; anything else aligns left.
        /// </summary>
        public static AlignType ToAlignType(string value)
        {
            switch ((value ?? string.Empty).ToLowerInvariant())
            {
                case "center":
                    return AlignType.Center;
                case "right":
                    return AlignType.Right;
                default:
                    return AlignType.Left;
            }
        }
    }
}
