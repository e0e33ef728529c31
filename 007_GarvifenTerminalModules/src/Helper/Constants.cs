namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Table of cached validation requests and its columns.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Each name must match the CACHED_REQUESTS table and its columns in the database schema; a
        /// renamed column breaks every lookup built from these strings.
        /// </summary>
        public const string CACHED_REQUESTS_TNAME = "CACHED_REQUESTS";

        public const string COL_SERVID = "serv_id";

        public const string COL_REQUESTTYPE = "request_type";

        public const string COL_CURRLANGUAGE = "curr_language";

        public const string COL_EXPIRATIONDATE = "expiration_date";

        public const string COL_KEYVARS = "key_vars";

        public const string COL_KEY = "key";

        public const string COL_OUTVALIDATEARGS = "out_validate_args";
    }
}
