using System.Collections.Generic;

namespace Garvifen.BusinessObjects.QrNbu.Response
{
    /// <summary>
    /// Reply of the NBU QR payment start (the NCP context's DataResult): the banks that can pay by
    /// the QR and the QR payload that is appended to each bank's deeplink.
    /// </summary>
    public class QrNbuResponse
    {
        public List<Emitter> Emitters { get; set; }

        public string QrBase64Payload { get; set; }
    }
}
