using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.CommunalProperties
{
    /// <summary>
    /// Коммунальный счет платежа: список начислений (услуг), плательщик и расчетный период.
    /// </summary>
    public class CommunalInfo
    {
        public CommunalInfo()
        {
            CommunalUtilities = new List<CommunalUtility>();
            PayerInfos = new List<PayerInfo>();
        }

        public List<CommunalUtility> CommunalUtilities { get; set; }

        public List<PayerInfo> PayerInfos { get; set; }

        /// <summary>
        /// Каждое выбранное начисление оплачивается отдельным платежом своей услуги.
        /// </summary>
        public bool ConvertToClientServices { get; set; }

        /// <summary>
        /// Клиенту предлагается ввести период оплаты.
        /// </summary>
        public bool NeedEnterPeriod { get; set; }

        /// <summary>
        /// Без введенного периода оплата невозможна.
        /// </summary>
        public bool RequiredEnterPeriod { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }
    }
}
