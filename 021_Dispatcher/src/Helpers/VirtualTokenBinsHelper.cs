using System;
using System.Collections.Generic;
using System.Linq;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// The BINs of virtual card tokens (the card numbers that phone wallets hand over by NFC): a
    /// token is known when it starts with one of the terminal's token BINs. An unknown BIN is
    /// reported at most once a day, so repeated taps do not flood the event log.
    /// </summary>
    public class VirtualTokenBinsHelper
    {
        private const int BinLength = 6;

        private readonly Dictionary<string, DateTime> _lastReports = new Dictionary<string, DateTime>();

        public static string GetBin(string cardNumber)
        {
            return string.IsNullOrEmpty(cardNumber) || cardNumber.Length < BinLength ? cardNumber : cardNumber.Substring(0, BinLength);
        }

        public static bool IsKnownBin(string cardNumber, IEnumerable<string> tokenBins)
        {
            return !string.IsNullOrEmpty(cardNumber) && tokenBins != null && tokenBins.Any(bin => !string.IsNullOrEmpty(bin) && cardNumber.StartsWith(bin));
        }

        /// <summary>True when the BIN was not reported yet on the day of time; the report is then recorded.</summary>
        public bool TryRegisterReport(string bin, DateTime time)
        {
            lock (_lastReports)
            {
                if (_lastReports.TryGetValue(bin ?? string.Empty, out var last) && last.Date == time.Date)
                    return false;

                _lastReports[bin ?? string.Empty] = time;
                return true;
            }
        }
    }
}
