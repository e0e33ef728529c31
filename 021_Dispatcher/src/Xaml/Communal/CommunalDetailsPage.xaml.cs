/*
 * Shows one communal utility with commands to change its amount, edit its counters or return to
 * the items list. When the utility has ServiceInfo, the parameterized constructor builds a client
 * service from it and uses it to price the commission. Changing CommunalUtility also notifies
 * CounterEntered and HasCounters, because both are derived from it.
 */
using Dispatcher.Helpers;
using System.Linq;
using System.Windows.Input;
using Garvifen.BusinessObjects.CommunalProperties;
using Dispatcher.Controls.Commands;
using JetBrains.Annotations;
using Dispatcher.Commands;
using Dispatcher.Context;
using Interfaces.ClientService;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.Communal
{
    public partial class CommunalDetailsPage : Page
    {
        private CommunalUtility _communalUtility;
        private decimal _payAmount;
        private decimal _commissionByPaySum;
        private decimal _paySumWithCommission;

        public ICommand ChangeAmountCommand { get; private set; }
        public ICommand CountersCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand DetailsCommand { get; private set; }

        public IClientService ClientService { get; private set; }

        /// <summary>
        /// True only when a client service was built from ServiceInfo, which is never the case with
        /// the parameterless constructor.
        /// </summary>
        public bool HasCommission
        {
            get { return ClientService != null; }
        }

        public CommunalUtility CommunalUtility
        {
            get { return _communalUtility; }
            private set
            {
                _communalUtility = value;
                NotifyPropertyChanged("CommunalUtility");
                NotifyPropertyChanged("CounterEntered");
                NotifyPropertyChanged("HasCounters");
            }
        }

        /// <summary>
        /// Creates no BackCommand and sets no utility, so every counter flag is false and
        /// HasCommission is false.
        /// </summary>
        public CommunalDetailsPage()
        {
            InitializeComponent();

            ChangeAmountCommand = new RelayCommand(ExecuteChangeAmountCommand);
            NextCommand = new RelayCommand(ExecuteNextCommand);
            CountersCommand = new RelayCommand(ExecuteCountersCommand);
        }

        public CommunalDetailsPage(CommunalUtility communalUtility)
        {
            // The utility, the client service and the commands are all assigned before the XAML is
            // loaded.
            CommunalUtility = communalUtility;
            // Without ServiceInfo there is no client service, so the commission on the later line
            // falls back to 0.
            ClientService = CommunalUtility.ServiceInfo != null ? ClientServiceManager.CreateVariable(CommunalUtility.ServiceInfo) : null; 

            ChangeAmountCommand = new RelayCommand(ExecuteChangeAmountCommand);
            BackCommand = new RelayCommand(ExecuteBackCommand);
            NextCommand = new RelayCommand(ExecuteNextCommand);
            CountersCommand = new RelayCommand(ExecuteCountersCommand);
            InitializeComponent();
            // A null PayAmount counts as 0.
            PaySum = CommunalUtility.PayAmount.GetValueOrDefault();
            CommissionByPaySum = ClientService?.CommissionByCashSum(CommunalUtility.PayAmount.GetValueOrDefault()) ?? 0;
            // For example, a PayAmount of 100 with a CommissionByCashSum of 2 gives a total of
            // 102.
            PaySumWithCommission = PaySum + CommissionByPaySum;
        }

        private void ExecuteChangeAmountCommand(object o)
        {
            ComunalCommands.GoToAmountEnterPage.Execute(CommunalUtility);
        }

        private void ExecuteNextCommand(object o)
        {
            UIDispatcher.LoadPage("Communal/CommunalItemsList");
        }

        private void ExecuteBackCommand(object o)
        {
            // Back and Next both load the same items list page.
            UIDispatcher.LoadPage("Communal/CommunalItemsList");
        }

        private void ExecuteCountersCommand(object o)
        {
            ComunalCommands.GoToCounterEditPage.Execute(CommunalUtility);
        }

        public decimal PaySum
        {
            get { return _payAmount; }
            set
            {
                _payAmount = value;
                NotifyPropertyChanged("PaySum");
            }
        }

        public decimal CommissionByPaySum
        {
            get { return _commissionByPaySum; }
            set
            {
                _commissionByPaySum = value;
                NotifyPropertyChanged("CommissionByPaySum");
            }
        }

        public decimal PaySumWithCommission
        {
            get { return _paySumWithCommission; }
            set
            {
                _paySumWithCommission = value;
                NotifyPropertyChanged("PaySumWithCommission");
            }
        }

        public bool CounterEntered
        {
            get
            {
                // False when the utility or its counters are null or empty, and otherwise true
                // only if some counter has IsEntered set.
                return CommunalUtility?.Counters?.Any()==true && CommunalUtility?.Counters?.Any(x => x.IsEntered)==true;
            }
        }

        public bool HasCounters
        {
            get
            {
                return CommunalUtility?.Counters?.Any() ?? false;
            }
        }

    }
}
