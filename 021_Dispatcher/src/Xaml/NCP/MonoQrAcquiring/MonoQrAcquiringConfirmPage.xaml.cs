/*
 * Code-behind for a QR confirmation page. It sets a 180 timeout and binds a new confirmation view
 * model, whose QR string is shown in the QrCode control.
 */
using Dispatcher.Xaml.NCP.MonoQrAcquiring.ViewModels;

namespace Dispatcher.Xaml.NCP.MonoQrAcquiring
{
    /// <summary>
    /// Interaction logic for MonoQrAcquiringConfirmPage.xaml
    /// </summary>
    public partial class MonoQrAcquiringConfirmPage
    {
        public MonoQrAcquiringConfirmPage()
        {
            this.Timeout = 180;
            this.InitializeComponent();
            
            MonoQrAcquiringConfirmViewModel vm = new MonoQrAcquiringConfirmViewModel();
            this.DataContext = vm;
            // QrCode is filled once, at construction, so later changes to Qr do not reach it.
            this.QrCode.Text = vm.Qr;
            this.UninitializeOnUnload = vm;
        }
    }
}
