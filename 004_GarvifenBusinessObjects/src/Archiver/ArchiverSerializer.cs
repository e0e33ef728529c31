using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Archiver
{
    /// <summary>
    /// Packs an object for storage or transfer: JSON text (type names kept for abstract members),
    /// GZip-compressed. ExtractObject reverses ArchiveObject.
    /// </summary>
    public static class ArchiverSerializer
    {
        /// <summary>
        /// TypeNameHandling.Auto writes a $type entry only where the runtime type differs from the
        /// declared one, so abstract members round-trip; ExtractObject must read with these same
        /// settings.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public static byte[] ArchiveObject<T>(T value)
        {
            return ArchiveObject((object)value);
        }

        public static byte[] ArchiveObject(object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, JsonSettings));
            using (var output = new MemoryStream())
            {
                // The GZip stream must be disposed before ToArray, because disposing flushes the
                // final compressed block and trailer.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(bytes, 0, bytes.Length);
                return output.ToArray();
            }
        }

        public static T ExtractObject<T>(byte[] data)
        {
            // Null or empty input gives default(T) rather than an exception.
            if (data == null || data.Length == 0)
                return default(T);

            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), JsonSettings);
        }
    }
}
