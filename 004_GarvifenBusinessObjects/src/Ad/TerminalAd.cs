using System;
using System.Collections.Generic;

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

        public List<AdData> Data { get; set; }

        public List<int> Services { get; set; }

        public List<int> ExceptableServices { get; set; }
    }
}
