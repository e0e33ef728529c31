using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Service;
using Interfaces.ClientService;

namespace Garvifen.BusinessObjects.CommunalProperties
{
    /// <summary>
    /// Начисление коммунального счета: сумма к оплате и услуга, которой она платится.
    /// </summary>
    public class CommunalUtility
    {
        public int ServiceId { get; set; }

        public string Name { get; set; }

        public decimal? PayAmount { get; set; }

        /// <summary>
        /// Задолженность по начислению.
        /// </summary>
        public decimal Debt { get; set; }

        /// <summary>
        /// Заголовок начисления (номер перевода или текст).
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// Услуга терминала, которой оплачивается начисление.
        /// </summary>
        public ServiceInfo ServiceInfo { get; set; }

        /// <summary>
        /// Начисление выбрано к оплате.
        /// </summary>
        public bool UtilityToPay { get; set; }

        /// <summary>
        /// Передается на сервер, даже если не выбрано к оплате.
        /// </summary>
        public bool AlwaysSend { get; set; }

        /// <summary>
        /// Строка оплачивает остаток другой услугой.
        /// </summary>
        public bool IsRest { get; set; }

        /// <summary>
        /// Услуга, добавленная к счету на терминале (строка остатка).
        /// </summary>
        public IClientService Service { get; set; }

        /// <summary>
        /// Строка создана из услуги терминала, а не пришла в счете.
        /// </summary>
        public bool IsService => Service != null;

        /// <summary>
        /// Платеж услуги начисления, по которому считается его комиссия.
        /// </summary>
        public IClientService UtilityService { get; set; }

        /// <summary>
        /// Meters of the utility (none for a utility paid without meter readings).
        /// </summary>
        public List<Counter> Counters { get; set; }

        /// <summary>
        /// Every meter of the utility is entered; true for a utility without meters.
        /// </summary>
        public bool CountersIsEntered => Counters == null || Counters.All(counter => counter.IsEntered);
    }
}
