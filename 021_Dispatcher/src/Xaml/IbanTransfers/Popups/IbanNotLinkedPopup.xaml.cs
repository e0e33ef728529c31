/*
 * Popup offering to link an IBAN on the terminal. On creation it asks the service dictionary for
 * services attached to the "IbanTransfers/PhoneLink" page and keeps the first as LinkService. The
 * link command first runs the optional LinkOnTerminal callback. It then opens LinkService's page,
 * passing the client's "tel_number" when set, or just closes the dialog when no service was found.
 */
using System;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Containers;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.IbanTransfers.Popups
{
    /// <summary>
    /// Interaction logic for IbanNotLinkedPopup.xaml
    /// </summary>
    public partial class IbanNotLinkedPopup : PopupBox
    {
        private Interfaces.IServiceDictionary _serviceDictionary;
        private bool _hasLinkIbanService;
        private Garvifen.BusinessObjects.Service.ServiceInfo _linkService;

        /// <summary>
        /// Resolved on first use and then cached in the field.
        /// </summary>
        protected Interfaces.IServiceDictionary ServiceDictionary =>
            _serviceDictionary ?? (_serviceDictionary = DependencyManager.Resolve<Interfaces.IServiceDictionary>());

        public ICommand LinkOnTerminalCommand { get; }

        public Action LinkOnTerminal { get; set; }

        public bool HasLinkIbanService
        {
            get => _hasLinkIbanService;
            set
            {
                // Equal values return early, so bindings are notified only on a real change.
                if (_hasLinkIbanService == value)
                {
                    return;
                }

                _hasLinkIbanService = value;
                NotifyPropertyChanged(nameof(HasLinkIbanService));
            }
        }

        public Garvifen.BusinessObjects.Service.ServiceInfo LinkService
        {
            get => _linkService;
            set
            {
                if(_linkService == value)
                {
                    return;
                }

                _linkService = value;
                NotifyPropertyChanged(nameof(LinkService));
            }
        }

        public IbanNotLinkedPopup()
        {
            LinkOnTerminalCommand = new RelayCommand(ExecuteLinkOnTerminal);
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            try
            {
                // A lookup failure is logged and leaves HasLinkIbanService false and LinkService
                // null. A non-null but empty result sets the flag while LinkService stays null.
                var services = ServiceDictionary.GetServicesByPage("IbanTransfers/PhoneLink");

                if(services != null)
                {
                    HasLinkIbanService = true;
                    LinkService = services.FirstOrDefault();
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void ExecuteLinkOnTerminal(object args)
        {
            // The callback runs before the branch below, so it fires whether the popup navigates
            // or just closes.
            LinkOnTerminal?.Invoke();

            if(LinkService != null)
            {
                Logger.Info($"Перехід на сторінку підв'язування IBAN до номера телефону, Сервіс: {LinkService.ID}");

                var servicePageParameters = new Dictionary<string, string>();
                // The phone number is forwarded only when the variable exists; otherwise the
                // service page gets an empty parameter dictionary.
                if (ClientService.Variables.TryGetVariable("tel_number", out string phoneNumber))
                {
                    servicePageParameters.Add("tel_number", phoneNumber);
                }

                // Invalid services are removed before loading the link service page.
                Context.ModuleContext.ClientServiceContext.RemoveInvalidServices();
                Helpers.UIDispatcher.LoadServicePage(LinkService.ID, false, true, servicePageParameters, false, true);
                return;
            }

            Helpers.UIDispatcher.CloseDialogWindow();
        }
    }
}
