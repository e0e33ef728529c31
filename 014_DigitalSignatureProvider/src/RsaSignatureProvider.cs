/*
 * Signs and verifies arbitrary objects with RSA: the object is binary-serialized, hashed with
 * SHA-1, and the hash is signed or checked by the supplied RSA provider. The derived provider
 * takes that RSA provider from the terminal certificate, using its private key to sign and its
 * public key to verify.
 */
using System.Security.Cryptography;
using DigitalSignatureProvider.Interfaces;
using Garvifen.Terminal.Modules;

namespace DigitalSignatureProvider
{
    public class RsaSignatureProvider
    {
        private readonly IBinarySerializer _binarySerializer;

        public RsaSignatureProvider(IBinarySerializer binarySerializer)
        {
            _binarySerializer = binarySerializer;
        }

        public byte[] Sign(object objToSign, RSACryptoServiceProvider csp)
        {
            var sha1 = new SHA1Managed();
            var objBytes = _binarySerializer.GetBytes(objToSign);
            var hashBytes = sha1.ComputeHash(objBytes);

            // The SHA-1 OID tells the provider which hash the bytes came from; Verify must hash
            // the same serialized bytes for a match.
            return csp.SignHash(hashBytes, CryptoConfig.MapNameToOID("SHA1"));
        }

        public bool Verify(object objToVerify, RSACryptoServiceProvider csp, byte[] signature)
        {
            var sha1 = new SHA1Managed();
            var objBytes = _binarySerializer.GetBytes(objToVerify);
            var hashBytes = sha1.ComputeHash(objBytes);

            return csp.VerifyHash(hashBytes, CryptoConfig.MapNameToOID("SHA1"), signature);
        }
    }

    public class GarvifenSignatureProvider : RsaSignatureProvider,
                                              IDigitalSignatureProvider
    {
        public GarvifenSignatureProvider(IBinarySerializer serializer)
            : base(serializer)
        {
        }

        public byte[] Sign(object objToSign)
        {
            // Requires a terminal certificate whose private key is an RSACryptoServiceProvider;
            // otherwise the cast or member access throws.
            var csp = (RSACryptoServiceProvider)Certificates.GetTerminalCertificate().PrivateKey;
            return Sign(objToSign, csp);
        }

        public bool Verify(object objToVerify, byte[] signature)
        {
            var csp = (RSACryptoServiceProvider)Certificates.GetTerminalCertificate().PublicKey.Key;
            return Verify(objToVerify, csp, signature);
        }
    }
}
