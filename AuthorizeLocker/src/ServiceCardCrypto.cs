using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Interfaces;

namespace AuthorizeLocker
{
    /// <summary>
    /// Hashes of service cards and their PINs. A card is kept only as an HMAC-SHA256 of its number and issuer keyed
    /// with the server's pepper; a PIN only as a salted PBKDF2 hash.
    /// </summary>
    public static class ServiceCardCrypto
    {
        private const int PinIterations = 10000;

        /// <summary>
        /// Hex hash of the card; null when the card has no number or there is no pepper.
        /// </summary>
        public static string CardHash(CardData card, string pepperBase64)
        {
            if (card == null || string.IsNullOrEmpty(card.Number) || string.IsNullOrEmpty(pepperBase64))
                return null;

            using (var hmac = new HMACSHA256(Convert.FromBase64String(pepperBase64)))
                return ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(card.Number + "|" + card.Issuer)));
        }

        public static string NewSalt()
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            return Convert.ToBase64String(salt);
        }

        public static string PinHash(string pin, string saltBase64)
        {
            using (var kdf = new Rfc2898DeriveBytes(pin ?? string.Empty, Convert.FromBase64String(saltBase64), PinIterations))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }

        public static bool VerifyPin(string pin, string saltBase64, string pinHash)
        {
            if (string.IsNullOrEmpty(saltBase64) || string.IsNullOrEmpty(pinHash))
                return false;
            var actual = Convert.FromBase64String(PinHash(pin, saltBase64));
            var expected = Convert.FromBase64String(pinHash);
            // Compared in full, so the time taken does not tell how many bytes matched.
            return actual.Length == expected.Length && actual.Zip(expected, (a, b) => a ^ b).Aggregate(0, (x, y) => x | y) == 0;
        }

        /// <summary>
        /// A short form of the card hash for logs and event texts; the hash itself is never shown.
        /// </summary>
        public static string Fingerprint(string cardHash)
        {
            return string.IsNullOrEmpty(cardHash) ? "?" : cardHash.Substring(0, Math.Min(8, cardHash.Length));
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
