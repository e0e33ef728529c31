namespace Garvifen.BusinessObjects.Archiver
{
    /// <summary>
    /// Writes objects of one type in the ArchiverSerializer format.
    /// </summary>
    public class Serializer<T>
    {
        public byte[] WriteObject(T value)
        {
            return ArchiverSerializer.ArchiveObject(value);
        }
    }
}
