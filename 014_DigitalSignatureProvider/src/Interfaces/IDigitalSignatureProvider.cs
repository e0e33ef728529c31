/*
 * Signs an object, or checks a signature against it, using implementation-chosen keys.
 */
namespace DigitalSignatureProvider.Interfaces
{
    public interface IDigitalSignatureProvider
    {
        byte[] Sign(object objToSign);
        bool Verify(object objToVerify, byte[] signature);
    }
}
