// Plain stand-in for the ECRCommX COM library's BPOS1Lib object (driver of the Ingenico bank card terminal):
// no terminal is attached here. Every command ends at once with LastResult 1 (error) and the
// "no connection" error, so callers see a failed operation; no card, transaction or totals data is filled.
// Only the members that PosTerminal.PosIngenico calls are present.
namespace ECRCommXLib
{
    public class BPOS1LibClass
    {
        private const byte ErrorResult = 1;
        private const int NoConnectionErrorCode = 4;

        public string LibraryVersion => "stand-in";

        /// <summary>
        /// 0 - ok, 1 - error, 2 - command still running.
        /// </summary>
        public byte LastResult { get; private set; }

        public byte LastStatMsgCode { get; private set; }

        public int LastErrorCode { get; private set; }

        public string LastErrorDescription { get; private set; }

        public string TerminalInfo { get; private set; }

        public string CardHolder { get; private set; }

        public string PAN { get; private set; }

        public string RRN { get; private set; }

        public uint Amount { get; private set; }

        public string AuthCode { get; private set; }

        public string CurrencyCode { get; private set; }

        public string ExpDate { get; private set; }

        public uint InvoiceNum { get; private set; }

        public string IssuerName { get; private set; }

        public string TerminalID { get; private set; }

        public string MerchantID { get; private set; }

        public int ResponseCode { get; private set; }

        public double TotalsDebitAmt { get; private set; }

        public uint TotalsDebitNum { get; private set; }

        public double TotalsCreditAmt { get; private set; }

        public uint TotalsCreditNum { get; private set; }

        public double TotalsCancelledAmt { get; private set; }

        public uint TotalsCancelledNum { get; private set; }

        public void useLogging(int level, string path)
        {
        }

        public void CommOpen(byte port, int baudRate) => NoTerminal();

        public void CommOpenTCP(string ipAddress, string port) => NoTerminal();

        public void CommClose()
        {
        }

        public void Ping() => NoTerminal();

        public void POSGetInfo() => NoTerminal();

        public void Cancel() => NoTerminal();

        public void Purchase(uint amount, uint addAmount, byte merchantId) => NoTerminal();

        public void CorrectTransaction(uint amount, uint addAmount) => NoTerminal();

        public void Confirm() => NoTerminal();

        public void CheckConnection(byte merchantId) => NoTerminal();

        public void Settlement(byte merchantId) => NoTerminal();

        private void NoTerminal()
        {
            LastResult = ErrorResult;
            LastErrorCode = NoConnectionErrorCode;
            LastErrorDescription = "No connection with terminal";
        }
    }
}
