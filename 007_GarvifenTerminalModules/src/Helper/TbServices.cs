namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Table SERVICES.
    /// </summary>
    internal static class TbServices
    {
        public const string TableName = "SERVICES";

        /// <summary>
        /// Same column name, serv_id, as the service columns of the other tables.
        /// </summary>
        public const string ServIdField = "serv_id";
    }
}
