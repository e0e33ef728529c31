using System.Collections.Generic;
using Garvifen.BusinessObjects.Service;

namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// Server answer to a planned connect.
    /// </summary>
    public class PlannedConnectResult
    {
        /// <summary>
        /// Commands waiting for the kiosk.
        /// </summary>
        public int CommandsCount { get; set; }
        public bool AllowReceivePayments { get; set; }
        public string AllowReceivePaymentsDescrition { get; set; }
        public List<ServiceTechnicalBreak> TechnicalBreaksServices { get; set; }
    }
}
