using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.CommunalProperties.DTO
{
    /// <summary>
    /// The communal bill as it is kept in the "communal_template" variable (JSON).
    /// </summary>
    public class CommunalTemplate
    {
        public List<CommunalUtility> CommunalUtilities { get; set; }

        public List<PayerInfo> PayerInfos { get; set; }

        public bool ConvertToClientServices { get; set; }

        public bool NeedEnterPeriod { get; set; }

        public bool RequiredEnterPeriod { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }
    }
}
