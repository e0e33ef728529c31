using Garvifen.BusinessObjects.Archiver;

namespace Garvifen.Terminal.Modules.Archiver
{
    /// <summary>
    /// Reads back what Serializer&lt;T&gt;.WriteObject wrote (the ArchiverSerializer format).
    /// </summary>
    internal static class Serializer
    {
        public static T ExtractObject<T>(byte[] data)
        {
            return ArchiverSerializer.ExtractObject<T>(data);
        }
    }
}
