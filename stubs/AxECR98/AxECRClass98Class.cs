// Plain stand-in for the AxECR98 COM component (Verifone POS terminal driver): no POS terminal is attached here.
// Settings are kept; every terminal command completes at once through OnTrxComplete with NoDeviceCode,
// so callers waiting for the terminal see a failed operation. No card or transaction data is ever filled.
// The events have the signatures of 003's _IAxECRClass98Events (OnTrxComplete(uint), OnMsgReceived(string)).
using System;

namespace AXECR98Lib
{
    public class AxECRClass98Class
    {
        /// <summary>
        /// Result code sent with OnTrxComplete: the terminal did not answer.
        /// </summary>
        public const uint NoDeviceCode = 0xFFFF;

        public event Action<uint> OnTrxComplete;

        public event Action<string> OnMsgReceived;

        public int EnableLogs { get; set; }

        /// <summary>
        /// Non-zero: results are reported by events.
        /// </summary>
        public short EventIf { get; set; }

        public string LogPath { get; set; }

        public string PosIP { get; set; }

        public ushort PosPort { get; set; }

        public int TransportType { get; set; }

        public string CardName { get; private set; }

        public string TrxPANp { get; private set; }

        public string TrxRRNp { get; private set; }

        public double LastTrxAmount { get; private set; }

        public double LastTrxTotalAmount { get; private set; }

        public double LastTrxAddAmount { get; private set; }

        public string ApprovalCode { get; private set; }

        public int CurrencyCode { get; private set; }

        public int CardExpireMonth { get; private set; }

        public int CardExpireYear { get; private set; }

        public int InvoceNumber { get; private set; }

        public string IssuerName { get; private set; }

        public string TerminalID { get; private set; }

        public string MerchantId { get; private set; }

        public string DLLVersion => "stand-in";

        public int SalesCount { get; private set; }

        public int TotalTrxCount { get; private set; }

        public int RefundsCount { get; private set; }

        public void PosOpen(int comPort)
        {
        }

        public void PosClose()
        {
        }

        public string PosGetInfo()
        {
            return string.Empty;
        }

        public void PosPing()
        {
            CompleteWithoutDevice();
        }

        public void PosEchoTest()
        {
            CompleteWithoutDevice();
        }

        public void PosPurchaseMer(double amount, double addAmount, byte merchant)
        {
            CompleteWithoutDevice();
        }

        public void PosConfirm()
        {
            CompleteWithoutDevice();
        }

        public void PosAbortTrx()
        {
            CompleteWithoutDevice();
        }

        public void PosSettleReported()
        {
            CompleteWithoutDevice();
        }

        public void PosSettleReportedMer(byte merchant)
        {
            CompleteWithoutDevice();
        }

        private void CompleteWithoutDevice()
        {
            if (EventIf != 0)
            {
                OnTrxComplete?.Invoke(NoDeviceCode);
            }
        }
    }
}
