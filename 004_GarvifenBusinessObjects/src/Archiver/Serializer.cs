namespace Garvifen.BusinessObjects.Archiver
{
    /// <summary>
    /// Reads back what Serializer&lt;T&gt;.WriteObject wrote (the ArchiverSerializer format).
    /// </summary>
    public static class Serializer
    {
        public static T ExtractObject<T>(byte[] data)
        {
            return ArchiverSerializer.ExtractObject<T>(data);
        }
    }
}
