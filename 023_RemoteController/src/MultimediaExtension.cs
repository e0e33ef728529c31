using Garvifen.BusinessObjects.Media;

namespace RemoteController
{
    /// <summary>
    /// Prepares a multimedia entry for the download manager. The download manager builds each
    /// file's address from the multimedia server setting and the entry's catalog and name, so an
    /// entry needs nothing beyond those.
    /// </summary>
    internal static class MultimediaExtension
    {
        public static MultimediaFactory ConfiguredMultimediaFactory { get; } = new MultimediaFactory();

        internal class MultimediaFactory
        {
            public T SetMultimediaUrls<T>(T multimedia) where T : IMultimedia
            {
                return multimedia;
            }
        }
    }
}
