/*
 * Builds the QR payout confirmation screen: it creates the view model, shows its QR text and
 * registers the view model to be uninitialized when the page unloads, which stops its polling.
 */
namespace Dispatcher.Xaml.Cashout.QrCashout
{
    using Dispatcher.Xaml.Cashout.QrCashout.ViewModels;

    /// <summary>
    /// Interaction logic for QrConfirmCashout.xaml
    /// </summary>
    public partial class QrConfirmCashout
    {
        #region Constructor, initializations, event handlers

        public QrConfirmCashout()
        {
            InitializeComponent();

            var viewModel = new QrConfirmCashoutViewModel();

            this.DataContext = viewModel;
            this.QrCode.Text = viewModel.Qr;
            this.UninitializeOnUnload = viewModel;
        }

        #endregion
    }
}
