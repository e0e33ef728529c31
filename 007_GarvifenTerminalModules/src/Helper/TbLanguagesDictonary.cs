namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Table LANGUAGES_DICTONARY: translated texts of services and buttons.
    /// </summary>
    internal static class TbLanguagesDictonary
    {
        public const string TableName = "LANGUAGES_DICTONARY";

        public const string LangDictIdField = "lang_dict_id";

        public const string LangIdField = "lang_id";

        public const string ServIdField = "serv_id";

        public const string LangButtonIdField = "lang_button_id";

        /// <summary>
        /// value holds the translated text for the language, service and button given by the other
        /// columns.
        /// </summary>
        public const string ValueField = "value";
    }
}
