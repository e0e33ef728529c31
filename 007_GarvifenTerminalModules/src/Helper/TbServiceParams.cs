namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Table SERVICE_PARAMS: page parameters of services.
    /// </summary>
    internal static class TbServiceParams
    {
        public const string TableName = "SERVICE_PARAMS";

        public const string ServIdField = "serv_id";

        public const string PageParamTypeField = "page_param_type";
    }
}
