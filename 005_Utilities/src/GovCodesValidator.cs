using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Checksums of Ukrainian state registration codes: the 10-digit taxpayer number of a person
    /// (RNOKPP, "INN") and the 8-digit code of a legal entity (EDRPOU).
    /// </summary>
    public static class GovCodesValidator
    {
        private static readonly int[] InnWeights = { -1, 5, 7, 9, 4, 6, 10, 5, 7 };

        /// <summary>
        /// True when the text (surrounding spaces ignored) is a 10-digit INN or an 8-digit EDRPOU
        /// code whose control digit matches.
        /// </summary>
        public static bool CheckIfInnInStrValid(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return false;

            var value = code.Trim();
            if (!value.All(char.IsDigit))
                return false;

            var digits = value.Select(c => c - '0').ToArray();

            if (digits.Length == 10)
            {
                var sum = 0;
                for (var i = 0; i < 9; i++)
                    sum += digits[i] * InnWeights[i];

                var control = sum % 11;
                if (control < 0)
                    control += 11;

                return control % 10 == digits[9];
            }

            if (digits.Length == 8)
            {
                var number = long.Parse(value);
                // Codes from 30000000 to 60000000 start their weights at 7, the rest at 1.
                var weights = number < 30000000 || number > 60000000
                    ? new[] { 1, 2, 3, 4, 5, 6, 7 }
                    : new[] { 7, 1, 2, 3, 4, 5, 6 };

                var control = Edrpou(digits, weights, 0);
                // A remainder of 10 is recounted with every weight raised by two.
                if (control > 9)
                    control = Edrpou(digits, weights, 2) % 10;

                return control == digits[7];
            }

            return false;
        }

        private static int Edrpou(int[] digits, int[] weights, int shift)
        {
            var sum = 0;
            for (var i = 0; i < 7; i++)
                sum += digits[i] * (weights[i] + shift);
            return sum % 11;
        }
    }
}
