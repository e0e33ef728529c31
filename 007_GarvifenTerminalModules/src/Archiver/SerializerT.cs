using Garvifen.BusinessObjects.Archiver;

namespace Garvifen.Terminal.Modules.Archiver
{
    /// <summary>
    /// Writes objects of one type in the ArchiverSerializer format.
    /// </summary>
    internal class Serializer<T>
    {
        public byte[] WriteObject(T value)
        {
            return ArchiverSerializer.ArchiveObject(value);
        }
    }
}
