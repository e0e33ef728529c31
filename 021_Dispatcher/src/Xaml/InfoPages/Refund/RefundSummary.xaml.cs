/*
 * This is the closing page of the refund flow. Its only logic is a lazily resolved, cached refund
 * context exposed as a property, which the SMS-code step fills with the refunded payments before
 * loading this page.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Containers;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Payments;
using System.Windows;
using System.Windows.Media.Animation;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.Refund
{
    public partial class RefundSummary : Page
    {
        #region Properties

        private IRefundContext _refundContext;

        public IRefundContext RefundContext => _refundContext ?? (_refundContext = DependencyManager.Resolve<IRefundContext>());

        #endregion Properties

        #region Constructors

        public RefundSummary()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
