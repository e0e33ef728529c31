using Dispatcher.Helpers;
using Dispatcher.Xaml.Verification.ViewModels;

namespace Dispatcher.Xaml.Verification.Popup
{
    /// <summary>
    /// The QR that the client scans to sign the verification in the Diia application.
    /// </summary>
    public partial class DiiaQrSign : Dispatcher.Controls.Page
    {
        public DiiaQrSign()
        {
            InitializeComponent();
        }

        public DiiaQrSign(int verificationTypeId)
            : this()
        {
            var viewModel = new DiiaQrViewModel((long)Variables["verification_id"], verificationTypeId, TimerControl, nameof(DiiaQrSign));
            InitializeOnLoad = viewModel;
            UninitializeOnUnload = viewModel;
            DataContext = InitializeOnLoad;
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(viewModel.Qr)) QrCode.Text = viewModel.Qr; };
        }

        /// <summary>
        /// When the page timer runs out, the popup is closed.
        /// </summary>
        public override void TimerTimeout()
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
