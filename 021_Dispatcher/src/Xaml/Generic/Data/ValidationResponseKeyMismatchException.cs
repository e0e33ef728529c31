using System;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// The server answered for a field the page does not have.
    /// </summary>
    public class ValidationResponseKeyMismatchException : Exception
    {
        public ValidationResponseKeyMismatchException(string ownerKey, string[] pageKeys)
            : base($"The page has no field \"{ownerKey}\" (its fields: {string.Join(", ", pageKeys)}).")
        {
            OwnerKey = ownerKey;
            PageKeys = pageKeys;
        }

        public string OwnerKey { get; }

        public string[] PageKeys { get; }
    }
}
