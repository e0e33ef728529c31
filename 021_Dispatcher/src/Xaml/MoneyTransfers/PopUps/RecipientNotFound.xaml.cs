/*
 * Popup that offers to open the money transfer card registration service. On construction it
 * resolves that service. It first tries the service ID held in a client-service variable and falls
 * back to the service manager's default registration service. The click handler removes invalid
 * services and loads the resolved service page. It closes the dialog whether or not a service was
 * found.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Context;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MoneyTransfers.PopUps
{
    /// <summary>
    /// Логика взаимодействия для RecipientNotFound.xaml
    /// </summary>
    public partial class RecipientNotFound : PopupBox
    {
        public RecipientNotFound()
        {
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            int serviceId;
            // When the variable is missing or not numeric, TryParse fails and Service stays null.
            // For example, "42" loads GetServiceInfo(42).
            if (int.TryParse(ClientService.Variables.ValueFor<string>("money_tranfer_card_registaration_service"), out serviceId))
                Service = DBContext.ServiceManager.GetServiceInfo(serviceId);

            // The fallback also applies when GetServiceInfo returns null for a parsed ID.
            Service = Service ?? DBContext.ServiceManager.GetMoneyTranferCardRegistarationService();
        }

        private Garvifen.BusinessObjects.Service.ServiceInfo _service;
        public Garvifen.BusinessObjects.Service.ServiceInfo Service
        {
            get
            {
                return _service;
            }
            set
            {
                _service = value;
                // Raises the change notification so bindings to Service refresh.
                NotifyPropertyChanged("Service");
            }
        }

        private void LoadService_Click(object sender, RoutedEventArgs e)
        {
            if (Service != null)
            {
                Logger.Info($"Перехід на сторінку підвя'язування номеру телефону до картки, Сервіс: {_service.ID}");
                // Invalid services are removed from the client service context before the new
                // service page is loaded.
                ModuleContext.ClientServiceContext.RemoveInvalidServices();
                UIDispatcher.LoadServicePage(_service.ID, false, true, null, false, true);
            }
            // Runs in both branches, so with no resolved service the click only dismisses the
            // popup.
            UIDispatcher.CloseDialogWindow();
        }
    }
}
