using Interfaces.ClientService;

namespace ClientServices
{
    /// <summary>
    /// State of one non-cash payment (NCP) on the server. It is active while the server's NCP
    /// record id is known.
    /// </summary>
    internal class NCPContext : INCPContext
    {
        public int? NCPId { get; set; }
        public int PayMethod { get; set; }
        public string ClientMessage { get; set; }
        public string DataResult { get; set; }
        public object NcpContextData { get; set; }
        public bool IsContextActive => NCPId.HasValue;

        /// <summary>
        /// Ends the NCP; the context keeps the payment method given.
        /// </summary>
        public void Clear(int payMethod = 0)
        {
            NCPId = null;
            PayMethod = payMethod;
            ClientMessage = null;
            DataResult = null;
            NcpContextData = null;
        }
    }
}
