namespace Garvifen.BusinessObjects.KioskApi.DataArchiver
{
    /// <summary>
    /// Names the archivers a service operation's data travels packed with (see
    /// DataArchiverAttribute).
    /// </summary>
    public static class DataArchiver
    {
        public enum Archiver
        {
            Zip,
            GZip
        }
    }
}
