using Dispatcher.Helpers;
using Dispatcher.Xaml.Verification.ViewModels;

namespace Dispatcher.Xaml.Verification.Popup
{
    /// <summary>
    /// Verification by Diia in two steps: the client scans the QR, then signs. Each step has its
    /// own timer.
    /// </summary>
    public partial class DiiaQrTwoStep : Dispatcher.Controls.Page
    {
        /// <summary>The verification method name the server gives this page.</summary>
        private const string VerificationMethodName = "DiiaQrInTwoStep";

        public DiiaQrTwoStep()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page starts with the QR step; the view model moves to the signing step when the
        /// server answers with the two-step QR. The server opens this page for its
        /// "DiiaQrInTwoStep" method only, so isTwoStep is always true.
        /// </summary>
        public DiiaQrTwoStep(int verificationTypeId, bool isTwoStep)
            : this()
        {
            var viewModel = new DiiaQrTwoStepViewModel((long)Variables["verification_id"], verificationTypeId,
                QrTimerControl, VerificationMethodName, false,
                signStep => signStep ? SignTimerControl : QrTimerControl);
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
