namespace Utilities
{
    /// <summary>
    /// Short form of <see cref="ParameterLocalizer"/> for screens: the UID of a payment
    /// parameter's name, and its localized name.
    /// </summary>
    public static class TerminalParameterLocalizer
    {
        /// <summary>
        /// UID of the parameter's name (from the database, else the built-in keys); null when none.
        /// </summary>
        public static int? GetParameterUid(string paramName)
        {
            return ParameterLocalizer.GetParameterInfo(paramName)?.Uid;
        }

        /// <summary>
        /// Localized name of the parameter; the parameter name itself when no translation exists.
        /// </summary>
        public static string Localize(string paramName)
        {
            return ParameterLocalizer.GetLocalizedParameter(paramName)?.LocalizedUid ?? paramName;
        }
    }
}
