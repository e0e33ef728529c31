/*
 * Maps mobile operator names to the dialing codes assigned to them, read from kiosk properties
 * with built-in defaults as a fallback. AllOperatorСodes builds its dictionary once, on first
 * access, by calling GetCodes for each operator key. GetCodes derives the operator name from the
 * enum name, loads the stored list through _dbKioskData and expands each entry with MakeCode. It
 * falls back to the _codes entry of that name when loading fails or yields nothing.
 * BaseOperatorСodes filters that cached dictionary down to the names in _baseOperators. The code
 * collections are the keys and the operator names are the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.DB;
using Interfaces.DB.Enums;
using log4net;
using Utilities.ExtensionHelpers;

namespace Utilities
{
    public static class OperatorCodesHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("OperatorCodesHelper");

        /// <summary>
        /// Коди операторів за замовчуванням.
        /// </summary>
        private static Dictionary<string, IEnumerable<string>> _codes = new Dictionary<string, IEnumerable<string>>
        {
            {"Lifcell", new List<string>() {"063", "073", "093", "63", "73", "93"}},
            {"Vodafone", new List<string>() {"050", "066", "075", "095", "099", "50", "66", "75", "95", "99"}},
            {"Minevik", new List<string>() {"067", "096", "097", "098", "67", "96", "97", "98"}},
            {"PeopleNet", new List<string>() {"092", "92"}},
            { "Intertelecom", new List<string>() {"031", "032", "033", "034", "035", "036", "037", "038", "041", "043", "044", "045", "046", "047", "048", "051", "052", "053", "054", "055", "056", "057", "061", "062", "064", "065", "069", "013", "044", "020", "011", "013", "015", "089", "094", "31", "32", "33", "34", "35", "36", "37", "38", "41", "43", "44", "45", "46", "47", "48", "51", "52", "53", "54", "55", "56", "57", "61", "62", "64", "65", "69", "13", "44", "2", "11", "13", "15", "89", "94" } },
            {"ThreeMob", new List<string>() {"091", "91"}},
        };

        /// <summary>
        /// Resolved once at type initialization; if it is null, the ?. chain in GetCodes yields
        /// null and the default codes are used.
        /// </summary>
        private static IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();

        public static Dictionary<IEnumerable<string>, string> AllOperatorСodes
        {
            get
            {
                // The first built dictionary is kept for the life of the process, so later changes
                // to the kiosk properties are not picked up.
                if (_allOperatorСodes != null) return _allOperatorСodes;

                _allOperatorСodes = new Dictionary<IEnumerable<string>, string>
                {
                    { GetCodes(KioskPropertyKeys.LifcellCodes), "Lifcell" },
                    { GetCodes(KioskPropertyKeys.VodafoneCodes), "Vodafone" },
                    { GetCodes(KioskPropertyKeys.MinevikCodes), "Minevik" },
                    { GetCodes(KioskPropertyKeys.PeopleNetCodes), "PeopleNet" },
                    { GetCodes(KioskPropertyKeys.IntertelecomCodes), "Intertelecom" },
                    { GetCodes(KioskPropertyKeys.ThreeMobCodes), "ThreeMob" }
                };

                return _allOperatorСodes;
            }
        }
        private static Dictionary<IEnumerable<string>, string> _allOperatorСodes;

        public static Dictionary<IEnumerable<string>, string> BaseOperatorСodes
        {
            get
            {
                // Built from AllOperatorСodes, so the first read here also triggers the property
                // reads if they have not run yet; the key collections are shared with that
                // dictionary.
                if (_baseOperatorСodes != null) return _baseOperatorСodes;

                // Limited to Lifcell, Vodafone and Minevik.
                _baseOperatorСodes = AllOperatorСodes
                    .Where(x => _baseOperators.Contains(x.Value))
                    .ToDictionary(k => k.Key, v => v.Value);

                return _baseOperatorСodes;
            }
        }
        private static Dictionary<IEnumerable<string>, string> _baseOperatorСodes;

        private static IEnumerable<T> SafeGet<T>(Func<IEnumerable<T>> getValue, IEnumerable<T> defValue)
            where T: class
        {
            try
            {
                var values = getValue?.Invoke();
                // An empty result is treated like a failure, so an empty property also falls back
                // to the defaults.
                if (values != null && values.Any()) return values;
            }
            catch (Exception ex)
            {
                // Any exception from the lookup is logged and swallowed, and the defaults are
                // returned instead.
                Logger.Error(ex);
            }

            return defValue;
        }

        private static IEnumerable<string> GetCodes(KioskPropertyKeys opertor)
        {
            var mobileOperator = opertor.ToString();
            // Only keys whose enum name ends in Codes are handled, and a key named XCodes yields
            // the name X. That name must exist in _codes, or the indexer below throws
            // KeyNotFoundException.
            if (!mobileOperator.EndsWith("Codes")) return null;
            mobileOperator = mobileOperator.Substring(0, mobileOperator.Length - "Codes".Length);

            // The fallback argument _codes[...] is evaluated before SafeGet runs, so it sits
            // outside SafeGet's try block.
            return SafeGet(() => _dbKioskData?.GetKioskProperty(opertor)
                .GetList()
                ?.SelectMany(MakeCode)
                .ToList(), _codes[mobileOperator]);
        }

        private static IEnumerable<string> MakeCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return Enumerable.Empty<string>();
            // Each stored code is expanded to both written forms. "050" gives "050" and "50". A
            // two-digit "50" gives "050" and "50". Any other code, such as "2", is kept as it is.
            return code.StartsWith("0")
                ? new[] {code, code.Substring(1)}
                : code.StartsWith("0") || code.Length != 2
                    ? new[] {code}
                    : new[] {"0" + code, code};
        }

        /// <summary>
        /// BaseOperatorСodes keeps only these names; they are compared case-sensitively with the
        /// value strings in AllOperatorСodes.
        /// </summary>
        private static string[] _baseOperators = { "Lifcell", "Vodafone", "Minevik" };
    }
}
