using System;
using System.Collections.Generic;
using Interfaces.ClientService;

namespace Dispatcher.BusinessObjects.ServiceCategories
{
    /// <summary>
    /// The client's payments of one month, as the payment history shows them.
    /// </summary>
    public class MonthlyPayment
    {
        /// <summary>The first day of the month.</summary>
        public DateTime Period { get; set; }

        public List<IClientService> Payments { get; } = new List<IClientService>();
    }
}
