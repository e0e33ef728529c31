/*
 * Offers only a return to the main menu. Both the timer timeout and the main menu button log the
 * event and load the default page, so neither path goes back to the page that opened the popup.
 */
using System.Windows;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using log4net;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopupWindows
{
    /// <summary>
    /// WelvitoResendLimitPopup.xaml
    /// </summary>
    public partial class WelvitoResendLimitPopup : PopupBox
    {
        protected static readonly ILog Logger = LogManager.GetLogger("WelvitoResendLimitPopup");

        public WelvitoResendLimitPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Закрытие формы по таймеру
        /// </summary>
        public override void TimerTimeout()
        {
            // Overrides the base timeout so that expiry also leads to the default page.
            Logger.Info("Закриття WelvitoResendLimitPopup по таймауту.");
            UIDispatcher.LoadDefaultPage();
        }

        /// <summary>
        /// Нажатие на кнопку 'Главное меню'
        /// </summary>
        private void MainMenu_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Вихід на головне меню.");
            UIDispatcher.LoadDefaultPage();
        }
    }
}
