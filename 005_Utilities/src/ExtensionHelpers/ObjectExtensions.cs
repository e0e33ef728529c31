namespace Utilities.ExtensionHelpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// ToString() of the value, or null for null.
        /// </summary>
        public static string SafeString(this object value)
        {
            return value?.ToString();
        }
    }
}
