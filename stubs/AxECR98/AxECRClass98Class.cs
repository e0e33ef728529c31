// Plain stand-in for the AxECR98 COM component (Verifone POS terminal driver): no POS terminal is attached here.
// Settings are kept; every terminal command completes at once through OnTrxComplete with NoDeviceCode,
// so callers waiting for the terminal see a failed operation. No card or transaction data is ever filled.
// Only a test's own call attaches a terminal (TerminalAttached) and sets its bank's answer (HostResponseCode):
// a purchase is then approved (0) or declined with that code, a confirmed purchase joins the day's batch,
// and a settlement reports the batch totals and closes it.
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

        /// <summary>
        /// Result code sent with OnTrxComplete when there is no purchase to confirm.
        /// </summary>
        public const uint TransactionNotFoundCode = 119;

        private const uint OkCode = 0;

        /// <summary>
        /// False (default): no terminal answers. Only a test sets it.
        /// </summary>
        public static bool TerminalAttached { get; set; }

        /// <summary>
        /// The bank's answer to a purchase on the attached terminal: 0 approves, any other code declines.
        /// </summary>
        public static uint HostResponseCode { get; set; }

        private static int _lastInvoice;
        private static int _batchCount;
        private static double _batchAmount;
        private bool _pending;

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
            Complete(OkCode);
        }

        public void PosEchoTest()
        {
            Complete(OkCode);
        }

        public void PosPurchaseMer(double amount, double addAmount, byte merchant)
        {
            if (!TerminalAttached)
            {
                Complete(NoDeviceCode);
                return;
            }

            LastTrxAmount = amount;
            LastTrxAddAmount = addAmount;
            LastTrxTotalAmount = amount + addAmount;
            _pending = HostResponseCode == OkCode;
            if (_pending)
            {
                InvoceNumber = ++_lastInvoice;
                TrxRRNp = DateTime.Now.ToString("yyMMdd") + InvoceNumber.ToString("D6");
                ApprovalCode = (InvoceNumber * 7919 % 1000000).ToString("D6");
            }
            else
            {
                TrxRRNp = null;
                ApprovalCode = null;
            }

            Complete(HostResponseCode);
        }

        public void PosConfirm()
        {
            if (!TerminalAttached)
            {
                Complete(NoDeviceCode);
                return;
            }

            if (!_pending)
            {
                Complete(TransactionNotFoundCode);
                return;
            }

            _pending = false;
            _batchCount++;
            _batchAmount += LastTrxTotalAmount;
            Complete(OkCode);
        }

        public void PosAbortTrx()
        {
            _pending = false;
            Complete(OkCode);
        }

        public void PosSettleReported()
        {
            if (!TerminalAttached)
            {
                Complete(NoDeviceCode);
                return;
            }

            // The batch totals are reported in the last-transaction fields, then the batch is closed.
            LastTrxAmount = LastTrxTotalAmount = _batchAmount;
            LastTrxAddAmount = 0;
            SalesCount = TotalTrxCount = _batchCount;
            RefundsCount = 0;
            _batchAmount = 0;
            _batchCount = 0;
            Complete(OkCode);
        }

        public void PosSettleReportedMer(byte merchant)
        {
            PosSettleReported();
        }

        private void Complete(uint code)
        {
            if (EventIf != 0)
            {
                OnTrxComplete?.Invoke(TerminalAttached ? code : NoDeviceCode);
            }
        }
    }
}
