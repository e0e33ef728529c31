namespace Garvifen.BusinessObjects.Certificates
{
    /// <summary>
    /// Request for a terminal certificate. Without CertificateSerial a new certificate is
    /// generated; Login and Password go in the UserInfo header.
    /// </summary>
    public class CertificateGenerationArgs
    {
        public int KioskID { get; set; }
        public int UserID { get; set; }
        public string CertificateSerial { get; set; }
        public string WindowsSerial { get; set; }
        public string BillAcceptorSerialNumber { get; set; }
        public string HddSerialNumber { get; set; }
        public string CsrPem { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
