/*
 * Builds the Mono QR payout screen: it creates the view model and shows its QR text. It also hands
 * the view model over to be uninitialized when the page unloads, and starts a countdown whose
 * interval is the view model's push timeout.
 */
namespace Dispatcher.Xaml.Cashout.MonoQrCashout
{
    using Commands;

    using Controls;
    using Controls.Commands;

    using Context;


    using Dispatcher.Xaml.Cashout.MonoQrCashout.ViewModels;
    using System.Windows;

    public partial class MonoQrCashoutPage
    {
        public MonoQrCashoutPage()           
        {
            var viewModel = new MonoQrCahoutViewModel();
            this.InitializeComponent();

            this.DataContext = viewModel;
            this.QrCode.Text = viewModel.Qr;
            this.UninitializeOnUnload = viewModel;

            // PushTimeout reads a kiosk property when it is accessed and falls back to 120 when
            // the property is unset.
            this.TimerControl.Interval = viewModel.PushTimeout;
            // When the countdown runs out, the view model closes the payout.
            this.TimerControl.Timeout += (sender, args) => viewModel.TimerTimeout();
            this.TimerControl?.Start();
        }
    }
}
