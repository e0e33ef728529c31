using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.NCP.QrNbu.ViewModels;
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP.QrNbu
{
    public partial class QrNbuConfirm
    {
        public QrNbuConfirm()
        {
            InitializeComponent();

            var viewModel = new QrNbuConfirmViewModel();
            // The page and the timer button share the view model's timeout, so both expire
            // together.
            Timeout = viewModel.QrTimeout;
            DataContext = viewModel;
            // The QR control is a WinForms control: it takes the view model's QR as its text.
            QrCode.Text = viewModel.Qr;
            UninitializeOnUnload = viewModel;

            QrTimer.Timeout = Timeout;
            QrTimer.StartTimer(true);
        }
    }
}
