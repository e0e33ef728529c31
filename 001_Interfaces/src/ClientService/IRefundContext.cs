using System.Collections.Generic;
using System.ComponentModel;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.ClientService 
{
    /// <summary>
    /// Through INotifyPropertyChanged, property changes can be reported to WPF bindings.
    /// </summary>
    public interface IRefundContext : INotifyPropertyChanged
    {
         long PayId { get; set; }

         string PhoneNumber { get; set; }

         string WelvitoCode { get; set; }

         /// <summary>
         /// Общее кол-во неудачнах генераций WELVITO - не
         /// должно превышать 3, далее обсолютное время в течение 10м
         /// </summary>
         byte GenWelvitoAttempts { get; set; }

         List<Garvifen.BusinessObjects.Payments.Payment> RefundedPayments { get; set; }

         bool CanGenerateWelvito();

         void Clear();
    }
}
