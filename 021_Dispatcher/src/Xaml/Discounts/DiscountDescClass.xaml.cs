/*
 * Shows the discount description with an agreement checkbox whose state is kept in the client
 * variable "chbx_agree". The constructor closes the kiosk lock and fills the page. Next stores
 * translated display data, checks whether a phone number must be entered and then starts
 * requisites validation. When validation completes, the PhoneNumber page is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Dispatcher.Context;
using Dispatcher.Controls.Helpers;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.Discounts
{
    using System.Windows.Controls;

    using Dispatcher.Controls;

    /// <summary>
    /// Interaction logic for DiscountDesc.xaml
    /// </summary>
    public partial class DiscountDescClass
    {
        public DiscountDescClass()
        {
            InitializeComponent();
            RequisitesValidator.CloseKioskLock();
            InitData();
        }

        private void InitData()
        {
            var discountText = string.Empty;
            // The checkbox is ticked only when the variable exists and the string form of its
            // value is exactly "1"; a missing variable leaves it clear.
            var chbxAgree = ClientServiceManager.CurrentItem.Variables.FirstOrDefault(var => var.Name == "chbx_agree");
            ChbxAgree.IsChecked = chbxAgree != null && chbxAgree.Value.ToString() == "1";

            try
            {
                discountText = LanguageContext.Translate(1300);
                VisualHelpers.SetFormattedText(DiscountDescr, discountText);
            }
            catch (Exception e)
            {
                // If translating or formatting fails, whatever text was obtained is shown
                // unformatted, which is empty when the translation itself threw.
                Logger.Error(e.Message, e);
                DiscountDescr.Text = discountText;
            }
        }

        private void AgreementConditionsClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowTextMessageBox(1344, 60, true);
        }

        private void ChbxAgreeClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox state is stored as "0".
            Variables["chbx_agree"] = ChbxAgree.IsChecked.GetValueOrDefault() ? "1" : "0";
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            if (!Next.IsEnabled)
            {
                return;
            }

            var displayData = ModuleContext.LanguageContext.Translate(1301);
            ClientService.DisplayData = displayData;
            // The phone-number check runs first, and requisites validation is started only through
            // the callback passed to it.
            UIDispatcher.CheckIfNeedEnterPhoneNumber(() => RequisitesValidator.BeginValidate());
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.GoToPreviousPage();
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            UIDispatcher.LoadPage("Discounts/PhoneNumber", false, false, true);
        }
    }
}
