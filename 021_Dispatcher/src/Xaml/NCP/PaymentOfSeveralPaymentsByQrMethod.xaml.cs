/*
 * Code-behind that binds a new QrConfirmViewModel, copies its Qr string into QrCode once, and
 * registers the model for unload.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP;

public partial class PaymentOfSeveralPaymentsByQrMethod
{
    public PaymentOfSeveralPaymentsByQrMethod()
    {
        InitializeComponent();
        QrConfirmViewModel pageVm = new QrConfirmViewModel();
        DataContext = pageVm;
        QrCode.Text = pageVm.Qr;
        UninitializeOnUnload = pageVm;
    }
}
