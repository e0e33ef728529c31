using System.Text;

namespace Garvifen.BusinessObjects.Archiver
{
    /// <summary>
    /// Serializer for one type: reads the UTF-8 bytes of the JSON text that Serializer.ExtractObject reads.
    /// </summary>
    public class Serializer<T>
    {
        public T ExtractObject(byte[] data)
        {
            return data == null ? default(T) : Serializer.ExtractObject<T>(Encoding.UTF8.GetString(data));
        }
    }
}
