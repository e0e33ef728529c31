using System.Linq;


namespace Utilities
{
    /// <summary>
    /// Маска символу.
    /// </summary>
    public static class MaskHelpers
     {        
        /// <summary>
        /// Отримуємо основний символ маски.
        /// </summary>
        /// <param name="displayPattern">Патерн.</param>
        /// <param name="defaultMaskChar">Дефолтний символ.</param>
        public static char GetPatternChar(this string displayPattern, char defaultMaskChar = '•')
        {
            if (string.IsNullOrEmpty(displayPattern))
                return defaultMaskChar;

            var analyzedChars = new[] { '*', '•', defaultMaskChar };

            // The most frequent character comes first, and ties keep the order of first
            // appearance.
            var groups = displayPattern.GroupBy(x => x).OrderByDescending(x => x.Count());
            var maxRepitions = groups.First().Key;

            // Спробуємо отримати символ маскування (крім символу пустоти).
            var result = '\0';
            // If the most frequent character is not punctuation, as with 'X' in "XXXX XXXX ****",
            // the pattern is searched for '*', '•', then the default, which gives '*' here.
            if (!char.IsPunctuation(maxRepitions))
            {
                result = analyzedChars.FirstOrDefault(x => groups.Any(g => g.Key == x));
                if (result == 0)
                    return defaultMaskChar;
                return result;
            }
            return maxRepitions;
        }
     }
}
