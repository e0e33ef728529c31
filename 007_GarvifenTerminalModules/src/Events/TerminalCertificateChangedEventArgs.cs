using System;
using System.Security.Cryptography.X509Certificates;

namespace Garvifen.Terminal.Modules.Events
{
    /// <summary>
    /// Carries the certificate as it stands after the change; it is set once and cannot be
    /// replaced.
    /// </summary>
    public class TerminalCertificateChangedEventArgs : EventArgs
    {
        public TerminalCertificateChangedEventArgs(X509Certificate2 newCertificate)
        {
            NewCertificate = newCertificate;
        }

        public X509Certificate2 NewCertificate { get; }
    }
}
