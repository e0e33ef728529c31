using System.Linq;
using Garvifen.BusinessObjects;

namespace Utilities
{
    /// <summary>
    /// Strips the input formatting (spaces, dashes, brackets) that screens add to entered values,
    /// so the value is stored and sent as the plain characters the client typed.
    /// </summary>
    public static class ValueFormatter
    {
        private static readonly char[] FormattingCharacters = { ' ', '-', '(', ')', '\u00A0' };

        public static string Trim(string value)
        {
            return value == null ? null : new string(value.Where(c => !FormattingCharacters.Contains(c)).ToArray());
        }

        /// <summary>
        /// Values of variables whose names carry no formatting (those not holding a number: not
        /// *number*, *phone* or *tel*) only lose surrounding spaces.
        /// </summary>
        public static string Trim(string name, string value)
        {
            var lower = name?.ToLowerInvariant() ?? string.Empty;
            var isNumber = lower.Contains("number") || lower.Contains("phone") || lower.Contains("tel");
            return isNumber ? Trim(value) : value?.Trim();
        }

        public static string Trim(this Variable variable)
        {
            return Trim(variable.Name, variable.Value?.ToString());
        }
    }
}
