namespace Garvifen.BusinessObjects.Archiver
{
    /// <summary>
    /// ArchiverSerializer for one type: reads back what ArchiverSerializer.ArchiveObject packed.
    /// </summary>
    public class ArchiverSerializer<T>
    {
        public T ExtractObject(byte[] data)
        {
            return ArchiverSerializer.ExtractObject<T>(data);
        }
    }
}
