/*
 * Produces a CheckToPrint for one cassette by the same steps as the default provider: it validates
 * the caller's keys, copies them, and adds bill rows and totals from the payment database, kiosk
 * properties, the terminal id and the cassette removal time. Its three services (payment database,
 * kiosk data and barcode designer) are resolved lazily and cached in fields. When a required key
 * is absent, it throws an InvalidContextParamsException holding the original dictionary.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using BarCodeDesigner;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.BusinessObjects;
using Garvifen.Terminal.Modules;
using Utilities;
using Certificates = Garvifen.Terminal.Modules.Certificates;

namespace PaymentModules.Encashment.Providers
{
    /// <summary>
    /// Builds the same receipt as the default provider, but uses NorviliaEncashCheckTemplate and
    /// takes the cassette barcode text from BarCodeDesigner.
    /// </summary>
    public class NorviliaEncashmentCheckProvider : IEncashmentCheckProvider
    {

        /// <summary>
        /// All three keys must be present, though cassette_id is the only one this class reads.
        /// </summary>
        private readonly string[] _requiredParams = { "cassette_id", "user_name", "user_login" };

        private IDBPaymentContext _paymentContextManager;
        private IDBKioskData _kioskData;
        private IBarCodeDesigner _barCodeDesigner;

        public IDBPaymentContext PaymentContextManager
        {
            get { return _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>()); }
        }

        public IDBKioskData KioskData
        {
            get { return _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>()); }
        }

        /// <summary>
        /// Resolved only when Create reaches the barcode step, so a failed validation never touches
        /// it.
        /// </summary>
        public IBarCodeDesigner BarCodeDesigner
        {
            get
            {
                return _barCodeDesigner ??
                       (_barCodeDesigner = DependencyManager.Resolve<IBarCodeDesigner>());
            }
        }

        public CheckToPrint Create(StringDictionary contextParams)
        {
            if (ValidateParams(contextParams))
            {
                var stringDictionary = new StringDictionary();
                // Caller keys are copied first, so a caller key that matches one added below, such
                // as terminal_id, makes StringDictionary.Add throw ArgumentException.
                foreach (var key in contextParams.Keys)
                {
                    stringDictionary.Add((string) key, contextParams[(string) key]);
                }
                var cassetteId = Convert.ToInt64(contextParams["cassette_id"]);
                var totalCount = 0;
                decimal totalValue = 0;

                var bills = string.Empty;
                var billsInfo = PaymentContextManager.GetLastCassetteBillsInfo(cassetteId, false);
                 
                foreach (var item in billsInfo)
                {
                    // Each row right-aligns the denomination, the bill count and their product in
                    // 12 characters each; 50 and 4 yield 50, 4 and 200.
                    bills += string.Format("{0,12}{1,12}{2,12}\r\n", item.Denomination, item.BillsCount, (item.Denomination*item.BillsCount));
                    totalCount += item.BillsCount;
                    totalValue += item.Denomination*item.BillsCount;
                }
                // The CRLF after the last row is removed so that bills_info ends on its last row;
                // with no bills it stays empty.
                if (!string.IsNullOrEmpty(bills))
                {
                    bills = bills.TrimEnd('\r', '\n');
                }
                // Width 24 spans the denomination and count columns, so the total count ends under
                // the counts and the total value under the row sums.
                var resultInfo = string.Format("{0,24}{1,12}", totalCount, totalValue);
                stringDictionary.Add("header", KioskData.GetKioskProperty(KioskPropertyKeys.InfoHeaderForEncashCheck));
                stringDictionary.Add("footer", KioskData.GetKioskProperty(KioskPropertyKeys.InfoFooterForEncashCheck));
                stringDictionary.Add("terminal_addr", KioskData.GetKioskProperty(KioskPropertyKeys.TerminalAddress));
                stringDictionary.Add("terminal_id", Certificates.TerminalID.ToString(CultureInfo.InvariantCulture));
                // Built from the cassette_id parameter, the same one used for the bill rows and
                // time. It stays under the cassette_id_base36 key because the
                // template's barcode reads that placeholder.
                var cassetteIdBase36 = BarCodeDesigner.MakeBarCode(new Cassette { CassetteID = cassetteId });
                stringDictionary.Add("cassette_id_base36", cassetteIdBase36);
                var timeRemoved = PaymentContextManager.GetCassetteRemovedTime(cassetteId) ??
                                  PaymentContextManager.GetLastPartialEncashmentTime(cassetteId);
                // With no removal time and no partial encashment time, DateTime.MinValue is used
                // and prints with year 0001.
                var removeTime = timeRemoved.HasValue ? timeRemoved.GetValueOrDefault().ToLocalTime() : DateTime.MinValue;
                stringDictionary.Add("date_time", removeTime.ToString("dd/MM/yyyy HH:mm:ss"));
                stringDictionary.Add("bills_info", bills);
                stringDictionary.Add("total_info", resultInfo);
                // This template places %terminal_id% and %cassette_id_base36% inside barcode
                // elements, which EncashmentCheckToHtmlConverter turns into images.
                var template = PaymentModules.Properties.Resources.NorviliaEncashCheckTemplate;
                return new CheckToPrint
                {
                    Parameters = stringDictionary,
                    Template = template
                };
            }
            throw new InvalidContextParamsException
            {
                ContextParams = contextParams
            };
        }

        private bool ValidateParams(StringDictionary contextParams)
        {
            return _requiredParams.All(contextParams.ContainsKey);
        }
       
    }
}
