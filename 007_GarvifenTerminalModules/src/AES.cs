using System;
using System.Security.Cryptography;
using System.Text;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Keys for the encrypted terminal database.
    /// </summary>
    internal static class AES
    {
        /// <summary>
        /// The database password for a terminal certificate serial number: hex SHA-256 of the
        /// serial, so every certificate gives its own password and the same serial the same one.
        /// </summary>
        public static string GetEncryptDatabaseKey(string serialNumber)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(serialNumber ?? string.Empty));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
