/*
 * Collects a phone number for a client service and adds that service as a change service. The
 * popup's data context is a view model whose Codes value comes from the service dictionary by
 * ServiceId. Its SelectWithPhone command is enabled only when IsComplete is true and a service is
 * set. Running it adds a tel_number variable and may set the display text. It then marks the
 * service valid and hands it to AddChangeService. On timeout the popup returns the bill through
 * the cash validator.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.ClientService;
using Garvifen.BusinessObjects;
using Utilities;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Interaction logic for MessageBoxPhoneEnterForChangeService.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class PhoneEnterForChangeService
    {
        public PhoneEnterForChangeService(IClientService clientService)
        {
            InitializeComponent();
            DataContext = new PhoneEnterForChangeServiceVM(clientService);
        }

        /// <summary>
        /// Does not call the base TimerTimeout; the only action here is logging and returning the
        /// bill.
        /// </summary>
        public override void TimerTimeout()
        {
            Logger.Debug("Выход по таумауту. Возврат купюры");
            ModuleContext.CashValidator.ReturnBill();
        }
    }

    
    class PhoneEnterForChangeServiceVM : PageVM
    {
        private readonly IServiceDictionary serviceDictionary;
        private IClientService _clientService;
        private string phoneNumber;
        private bool isComplete;
        private readonly RelayCommand selectServiceCommand;


        public PhoneEnterForChangeServiceVM(IClientService clientService)
        {
            serviceDictionary = DependencyManager.Resolve<IServiceDictionary>();
            selectServiceCommand = new RelayCommand(SelectServiceExecute, CanExecuteSelectCommand);
            ClientService = clientService;
        }

        public IClientService ClientService 
        {
            get
            {
                return _clientService;
            }
            set
            {
                _clientService = value;
                NotifyPropertyChanged(nameof(ClientService));
                // Codes is derived from ClientService, so its change is announced together with
                // the service.
                NotifyPropertyChanged(nameof(Codes));
            }
        }
        public bool IsComplete
        {
            get
            {
                return isComplete;
            }
            set
            {
                isComplete = value;
                NotifyPropertyChanged(nameof(IsComplete));
            }
        }
        public string PhoneNumber 
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                phoneNumber = value;
                NotifyPropertyChanged(nameof(PhoneNumber));
                // Only raises a change for IsComplete; its value is changed solely through the
                // IsComplete setter.
                NotifyPropertyChanged(nameof(IsComplete));
            }
        }

        /// <summary>
        /// Null when there is no service or no ServiceId; otherwise it reads the "Codes" entry for
        /// that service from the dictionary.
        /// </summary>
        public string Codes => ClientService?.ServiceId == null ? null : serviceDictionary.GetValue<string>(ClientService.ServiceId, "Codes");

        public RelayCommand SelectWithPhone => selectServiceCommand;

        private void SelectServiceExecute(object o)
        {
            ClientService.Variables.Add(new Variable("tel_number", PhoneNumber, VariableType.Other));

            // Display text that is empty, or that equals the service name (say both are the name),
            // is replaced by the phone number; any other custom text is kept.
            if (string.IsNullOrEmpty(ClientService.DisplayData) || ClientService.DisplayData == ClientService.Service.Name)
            {
	            ClientService.DisplayData = PhoneNumber;
            }
            ClientService.IsValid = true;
            ModuleContext.ClientServiceContext.AddChangeService(ClientService, true);
        }
        /// <summary>
        /// Gates SelectWithPhone: a complete number alone is not enough when ClientService is null.
        /// </summary>
        private bool CanExecuteSelectCommand(object o)
        {
            return IsComplete && ClientService != null;
        }
    }
}
