/*
 * Popup that BasePushPoller shows when the server asks the client to select another method. Both
 * the button handler and the popup timer's timeout send the client to the FinTel verification
 * page.
 */
using System.Windows;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using log4net;

namespace Dispatcher.Xaml.PhoneNumberVerification.MonoPushIdentification
{
    public partial class PushIdentificationErrorPopup : PopupBox
    {
        private readonly ILog Log = LogManager.GetLogger(typeof(PushIdentificationErrorPopup));

        public PushIdentificationErrorPopup()
        {
            InitializeComponent();
        }

        private void ChooseAnotherMethodClick(object sender, RoutedEventArgs e)
        {
            Log.Info("Перехід на інший метод ідентифікації.");
            UIDispatcher.LoadFinTelVerificationPage();
        }

        public override void TimerTimeout()
        {
            Log.Info("Перехід на інший метод ідентифікації по таймауту.");
            UIDispatcher.LoadFinTelVerificationPage();
        }
    }
}
