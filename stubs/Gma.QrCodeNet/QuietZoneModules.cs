// Small working replacement for Gma.QrCodeNet's QuietZoneModules (white border around a QR code, in modules).
namespace Gma.QrCodeNet.Encoding.Windows.Controls
{
    public enum QuietZoneModules
    {
        Zero = 0,
        Two = 2,
        Four = 4
    }
}
