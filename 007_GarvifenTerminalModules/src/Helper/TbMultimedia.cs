namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Table MULTIMEDIA: image and media files known to the kiosk.
    /// </summary>
    internal static class TbMultimedia
    {
        public const string TableName = "MULTIMEDIA";

        public const string MultimediaIdField = "multimedia_id";

        public const string MultimediaTypeIdField = "multimedia_type_id";

        public const string MultimediaCatalogField = "multimedia_catalog";

        public const string MultimediaNameField = "multimedia_name";

        public const string MultimediaMD5Field = "multimedia_md5";
    }
}
