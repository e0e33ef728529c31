using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Client
{
    /// <summary>
    /// Платеж клиента из личного кабинета (история, шаблон), из которого можно снова создать услугу.
    /// </summary>
    public class ClientPaymentDetail : IClientServiceConvertible
    {
        public long PayId { get; set; }

        /// <summary>The template the payment belongs to (a template's payments).</summary>
        public int ClientTemplateId { get; set; }

        public int ServId { get; set; }

        public int ServiceId => ServId;

        public decimal? PayAmount { get; set; }

        public string PropsStr { get; set; }

        public string PropsStrHidden { get; set; }

        public bool ProhibitEditingOnMultipleServicesPage { get; set; }

        public IList<Variable> Variables { get; set; }

        public IList<Commission> CommissionsOverride { get; set; }

        public DateTime RegDate { get; set; }
    }
}
