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
            // The view model is uninitialised when the page unloads, which disposes its poller and
            // delay timer.
            this.UninitializeOnUnload = viewModel;

            // The page timeout follows the PushTimeout kiosk property, 120 if unset.
            this.TimerControl.Timeout = viewModel.PushTimeout;
            this.TimerControl?.StartTimer();
        }
    }
}
