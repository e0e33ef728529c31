/*
 * Converts an object into the bytes that signatures are computed over.
 */
namespace DigitalSignatureProvider.Interfaces
{
    public interface IBinarySerializer
    {
        byte[] GetBytes(object obj);
    }
}
