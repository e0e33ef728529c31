using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Checks of entered card numbers and bank accounts (IBAN) before they are sent for validation.
    /// </summary>
    public static class AccountsValidator
    {
        /// <summary>
        /// A card number of 12 to 19 digits (spaces and dashes ignored) whose Luhn checksum holds.
        /// </summary>
        public static bool CheckCardNumber(string cardNumber)
        {
            if (string.IsNullOrWhiteSpace(cardNumber))
                return false;

            var digits = new string(cardNumber.Where(c => c != ' ' && c != '-').ToArray());
            if (digits.Length < 12 || digits.Length > 19 || !digits.All(char.IsDigit))
                return false;

            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    d *= 2;
                    if (d > 9)
                        d -= 9;
                }
                sum += d;
            }

            return sum % 10 == 0;
        }

        /// <summary>
        /// An IBAN (ISO 13616): country letters, two check digits and an alphanumeric account of
        /// 15 to 34 characters in all, spaces ignored; valid when its mod-97 remainder is 1.
        /// </summary>
        public static bool ValidateBankAccount(string iban)
        {
            if (string.IsNullOrWhiteSpace(iban))
                return false;

            var value = iban.Replace(" ", string.Empty).ToUpperInvariant();
            if (value.Length < 15 || value.Length > 34
                || !char.IsLetter(value[0]) || !char.IsLetter(value[1])
                || !char.IsDigit(value[2]) || !char.IsDigit(value[3])
                || !value.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z')))
                return false;

            // The first four characters move to the end; each letter becomes two digits (A = 10).
            var rearranged = value.Substring(4) + value.Substring(0, 4);
            var numeric = string.Concat(rearranged.Select(c => char.IsDigit(c) ? c.ToString() : (c - 'A' + 10).ToString()));

            var remainder = 0;
            foreach (var c in numeric)
                remainder = (remainder * 10 + (c - '0')) % 97;

            return remainder == 1;
        }
    }
}
