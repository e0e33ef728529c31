/*
 * Keyed table of string rows with a string-to-string row config map. The constructor creates both
 * collections empty, so they start out non-null.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects
{
    public class LookupData
    {
        public LookupData(string key)
        {
            Key = key;
            Rows = new List<List<string>>();
            RowConfig = new Dictionary<string, string>();
        }

        public string Key { get; private set; }
        /// <summary>
        /// Rows is a list of lists, so rows may differ in length. Nothing here checks them against
        /// RowConfig.
        /// </summary>
        public List<List<string>> Rows { get; private set; }
        public Dictionary<string, string> RowConfig { get; private set; }
    }
}
