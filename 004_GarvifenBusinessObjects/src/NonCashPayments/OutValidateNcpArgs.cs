using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Server answer to ValidateNcp.
    /// </summary>
    public class OutValidateNcpArgs
    {
        public bool Result { get; set; }
        public int NcpId { get; set; }
        public int PaymentMethod { get; set; }
        public string ClientDisplayMessage { get; set; }

        /// <summary>True when ClientDisplayMessage tells of an error.</summary>
        public bool IsErrorMessage { get; set; }
        public string DataResult { get; set; }
        public List<Variable> Vars { get; set; } = new List<Variable>();
    }
}
