using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// An advertisement (Ad row) with its placements and the services it is shown for or not.
    /// </summary>
    public class TerminalAd
    {
        public int AdId { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public long NumberOfShowing { get; set; }

        public bool IsActive { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// Tags split on ';' without empty entries; empty when Tags is empty.
        /// </summary>
        public List<string> TagsList => (Tags ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        public List<AdData> Data { get; set; }

        public List<int> Services { get; set; }

        public List<int> ExceptableServices { get; set; }

        /// <summary>The kiosk's current ads are switched off before this one is saved.</summary>
        public bool NeedDeactivateCurrentTerminalAds { get; set; }
    }
}
