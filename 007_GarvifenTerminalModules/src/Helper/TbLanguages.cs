namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Table LANGUAGES: the languages the kiosk offers.
    /// </summary>
    internal static class TbLanguages
    {
        public const string TableName = "LANGUAGES";

        public const string LangIdField = "lang_id";

        public const string LanguageField = "language";
    }
}
