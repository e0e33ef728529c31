/*
 * Payment-basket selection box; EnablePaymentBatch is the inverse of the service-wide
 * DisablePaymentBatch flag, read on every get and never notified.
 */
using Dispatcher.Context;

namespace Dispatcher.MessageBoxes
{
    public partial class MessageBoxSelectBasketOfPayments
    {
        public bool EnablePaymentBatch
        {
            get { return !ServiceContext.ServicesContext.DisablePaymentBatch; }
        }
        
        public MessageBoxSelectBasketOfPayments()
        {
            InitializeComponent();
        }
    }
}
