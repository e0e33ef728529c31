/*
 * Certificate kinds; PaymentSign is the only member, so default 0 matches none.
 */
namespace Garvifen.BusinessObjects.Certificates
{
    public enum CertificateType
    {
        PaymentSign = 1
    }
}
