/*
 * Serializes any object with BinaryFormatter into a byte array, which RsaSignatureProvider hashes
 * for signing and verification.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using DigitalSignatureProvider.Interfaces;

namespace DigitalSignatureProvider
{
    public class BinarySerializer : IBinarySerializer
    {
        public byte[] GetBytes(object obj)
        {
            var formatter = new BinaryFormatter();
            using (var memoryStream = new MemoryStream())
            {
                formatter.Serialize(memoryStream, obj);
                // ToArray copies the written bytes, so the result stays valid after the stream is
                // disposed.
                return memoryStream.ToArray();
            }
        }
    }
}
