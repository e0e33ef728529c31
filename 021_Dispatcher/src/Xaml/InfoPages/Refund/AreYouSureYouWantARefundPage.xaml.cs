/*
 * This is the confirmation step before a payment is refunded. The page holds the id of the payment
 * in question. Its no and close buttons only log and close the dialog. Yes copies the id into the
 * shared refund context and opens the phone-entry step. The refund context is resolved on first
 * use and cached.
 */
using Dispatcher.Controls;
using Interfaces.ClientService;
using log4net;
using System.Windows;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.Refund
{
    public partial class AreYouSureYouWantARefundPage : Page
    {
        protected static new readonly ILog Logger = LogManager.GetLogger("AreYouSureYouWantARefundPage");

        private IRefundContext _refundContext;

        public IRefundContext RefundContext => _refundContext ?? (_refundContext = DependencyManager.Resolve<IRefundContext>());

        public long PayId { get; set; }


        #region Constructors

        public AreYouSureYouWantARefundPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the id is stored.
        /// </summary>
        public AreYouSureYouWantARefundPage(long payId) : this()
        {
            PayId = payId;
        }

        #endregion

        #region Private

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Клієнт вказав НІТ відкликанню платежу.");

            Helpers.UIDispatcher.CloseDialogWindow();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Клієнт не впевнений, що хоче відкликати платіж.");

            Helpers.UIDispatcher.CloseDialogWindow();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Клієнт впевнений, що хоче відкликати платіж.");
            // The following refund pages read the payment id from the shared context rather than
            // from this page, so it must be set before the next step opens.
            RefundContext.PayId = PayId;

            // Opens the phone-entry step in a message box that closes after 60 with no close
            // button.
            Helpers.UIDispatcher.ShowMessageBox(new PhoneEnter(), dialogCloseTimeout: 60, hideClose: true, selectFooterButton: true);
        }

        #endregion
    }
}
