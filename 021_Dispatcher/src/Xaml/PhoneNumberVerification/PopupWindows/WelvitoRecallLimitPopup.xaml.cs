/*
 * Gives the client two ways forward. The main menu button and the timer timeout both load the
 * default page, while the SMS button executes the Validate window command with the code-generation
 * key.
 */
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces.ClientService.Data;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopupWindows
{
    /// <summary>
    /// Логика взаимодействия для WelvitoRecallLimitPopup.xaml
    /// </summary>
    public partial class WelvitoRecallLimitPopup : PopupBox
    {
        private IServiceVariableProxy userVariables;
        /// <summary>
        /// Fetched from the client service context on first use and cached for this instance.
        /// </summary>
        public IServiceVariableProxy UserVariables => userVariables ?? (userVariables = ModuleContext.ClientServiceContext.UserVariables);

        public WelvitoRecallLimitPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overrides the base timeout so that expiry leads to the default page.
        /// </summary>
        public override void TimerTimeout()
        {
            BaseContentControl.Logger.Info("Вихід на головне меню по таймауту.");
            UIDispatcher.LoadDefaultPage();
        }

        private void MainMenu_Click(object sender, RoutedEventArgs e)
        {
            BaseContentControl.Logger.Info("Клієнт обрав вийти на головне меню.");
            UIDispatcher.LoadDefaultPage();
        }

        private void SendSms_Click(object sender, RoutedEventArgs e)
        {
            BaseContentControl.Logger.Info("Клієнт обрав відправити смс.");
            // Runs the same Validate command and key as the SMS button of NoCallIsReceivedPopup,
            // but with no caller action beforehand.
            WindowCommands.Validate.Execute("generate_welvito_code_ft");
        }
    }
}
