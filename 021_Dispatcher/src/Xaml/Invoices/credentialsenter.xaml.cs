/*
 * Code-behind for the invoice CredentialsEnter page: it exposes the current client service id and,
 * when its dialog is rejected, returns to the default page with the service.
 */
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Exceptions;
using Utilities;

namespace Dispatcher.Xaml.Invoices
{
    /// <summary>
    ///     Interaction logic for CredentialsEnter.xaml
    /// </summary>
    public partial class CredentialsEnterClass : Page
    {
        public CredentialsEnterClass()
        {
            InitializeComponent();
            RequisitesValidator.CloseKioskLock(null);
        }

        public int CurrentServiceId
        {
            get { return ClientService.ServiceId; }
        }

        protected override void DialogReject(object sender)
        {
            UIDispatcher.LoadDefaultPageWithService();
        }
    }
}
