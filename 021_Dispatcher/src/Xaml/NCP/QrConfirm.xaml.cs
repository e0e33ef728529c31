using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP;

public partial class QrConfirm
{
    public QrConfirm()
    {
        // The page timeout is set before the markup is built. This page's view model gets no load
        // call, only unload.
        Timeout = 180;
        InitializeComponent();
        QrConfirmViewModel pageVm = new QrConfirmViewModel();
        DataContext = pageVm;
        // The QR control is a WinForms control: it takes the view model's QR as its text.
        QrCode.Text = pageVm.Qr;
        UninitializeOnUnload = pageVm;
    }
}
