// Small working replacement for Gma.QrCodeNet.Encoding.ErrorCorrectionLevel (QR error-correction level).
namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }
}
