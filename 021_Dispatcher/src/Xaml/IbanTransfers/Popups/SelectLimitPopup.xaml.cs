/*
 * Popup for choosing between a limit with and without verification. Each choice first checks its
 * optional callback. The default path stores "limit_type", removes "need_choose_limits" and starts
 * requisites validation. Closing the popup or a timeout loads the default page.
 */
using System;
using log4net;
using Utilities;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Containers;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.IbanTransfers.Popups
{
    /// <summary>
    /// Interaction logic for SelectLimitPopup.xaml
    /// </summary>
    public partial class SelectLimitPopup : PopupBox
    {
        public Action WithoutVerification { get; set; }
        public Action WithWerification { get; set; }

        public SelectLimitPopup()
        {
            InitializeComponent();
        }

        #region Click events

        private void WithoutVerificationClick(object sender, RoutedEventArgs e)
        {
            Logger.Info($"Вибрано ліміт без верифікації.");
            // A set callback replaces the default steps entirely because of the return.
            if (WithoutVerification != null)
            {
                WithoutVerification.Invoke();
                return;
            }

            ClientService.SetValue("limit_type", "without_verification");
            ClientService.Variables.RemoveVariable("need_choose_limits");
            RequisitesValidator.BeginValidate();
        }

        private void WithWerificationClick(object sender, RoutedEventArgs e)
        {
            Logger.Info($"Вибрано ліміт з верифікацією.");
            // Here there is no return: the callback runs first, and then "with_verification" is
            // stored and validation begins anyway.
            if (WithWerification != null)
            {
                WithWerification.Invoke();
            }

            ClientService.SetValue("limit_type", "with_verification");
            ClientService.Variables.RemoveVariable("need_choose_limits");
            RequisitesValidator.BeginValidate();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Helpers.UIDispatcher.LoadDefaultPage();
        }

        #endregion Click events

        public override void TimerTimeout()
        {
            // After the base timeout handling, the app returns to the default page, as the close
            // button does.
            base.TimerTimeout();
            Helpers.UIDispatcher.LoadDefaultPage();
        }
    }
}
