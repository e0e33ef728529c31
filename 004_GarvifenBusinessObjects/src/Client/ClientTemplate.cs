using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Client
{
    /// <summary>
    /// Шаблон платежа клиента: платежи, которые он повторяет.
    /// </summary>
    public class ClientTemplate
    {
        public int ClientTemplateId { get; set; }

        public string Name { get; set; }

        public DateTime RegDate { get; set; }

        public List<ClientPaymentDetail> PaymetDetailses { get; set; }
    }
}
