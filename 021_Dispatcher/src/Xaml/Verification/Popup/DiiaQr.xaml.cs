/*
 * Hosts the Diia QR popup page. The constructor that takes a verification type builds a
 * DiiaQrViewModel from the page's stored verification id and registers it for load and unload. It
 * then copies every new Qr value into the QrCode control, and the dialog closes when the page
 * timer runs out.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Verification.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Primitive;

namespace Dispatcher.Xaml.Verification.Popup
{
    /// <summary>
    /// Interaction logic for DiiaQr.xaml
    /// </summary>
    public partial class DiiaQr : Dispatcher.Controls.Page
    {
        public DiiaQr()
        {
            InitializeComponent();
        }

        public DiiaQr(int verificationTypeId)
            : this()
        {
            // The verification_id variable must be present and castable to long, or construction
            // fails before the view model exists.
            var viewModel = new DiiaQrViewModel((long)Variables["verification_id"], verificationTypeId, TimerControl, nameof(DiiaQr));
            InitializeOnLoad = viewModel;
            UninitializeOnUnload = viewModel;
            DataContext = InitializeOnLoad;
            // Only change notifications for Qr touch the control; the view model's other
            // properties reach the page through DataContext.
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(viewModel.Qr)) QrCode.Text = viewModel.Qr; };
        }

        public override void TimerTimeout()
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
