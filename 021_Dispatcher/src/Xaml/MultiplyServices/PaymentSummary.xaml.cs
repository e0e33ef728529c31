using System.Linq;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Dispatcher.Xaml.MultiplyServices.ViewModels;
using Dispatcher.Xaml.VelroTia;
using Garvifen.BusinessObjects.Payments;
using Network.ServiceClients.Model;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// The final page of a paid payment (UIDispatcher.FinalPaymentPage): the payments with their receipts (each shown,
    /// and printed where allowed, by the receipt popup), e-mail or SMS notice and saving as a template for the main
    /// payment; the terminal rating is offered when the page opens after a payment.
    /// </summary>
    public partial class PaymentSummary : ParameterizedPage<PrintPaymentsModel>
    {
        public PaymentSummary()
        {
            ShowReceiptCommand = new RelayCommand(o => UIDispatcher.ShowReceiptPopup(PageParameter, o.ToNullableLong() ?? 0));
            SendEmailNotificationCommand = new RelayCommand(o => UIDispatcher.ShowMessageBox(new EmailEnter(o.ToNullableLong(), NotificationContentType.Payment)));
            SendSmsNotificationCommand = new RelayCommand(o => UIDispatcher.ShowMessageBox(new PhoneEnter(o.ToNullableLong())));
            SavePaymentAsTemplate = new SavePaymentAsTemplateCommand(ModuleContext.ConnectionManager.PersonalAreaService,
                DependencyManager.Resolve<PersonalAreaSession>()).SavePaymentAsTemplate;
            InitializeComponent();
        }

        public RelayCommand ShowReceiptCommand { get; }
        public RelayCommand SendEmailNotificationCommand { get; }
        public RelayCommand SendSmsNotificationCommand { get; }
        public RelayCommand SavePaymentAsTemplate { get; }

        /// <summary>
        /// The first payment with no parent, else the first payment; 0 with no payments (as on the error page).
        /// </summary>
        public long MainPaymentId
        {
            get
            {
                var payments = PageParameter?.Payments;
                if (payments == null || payments.Count == 0)
                    return 0;
                return payments.FirstOrDefault(p => !p.ParentPayID.HasValue)?.PayID ?? payments.First().PayID;
            }
        }

        protected override void OnPageLoaded()
        {
            NotifyPropertyChanged(nameof(MainPaymentId));
            // A receipt looked up from the payment info pages is no new client to rate the terminal.
            if (PageParameter?.IsPaymentInfo != true)
                UIDispatcher.ShowNextEvaluation();
            base.OnPageLoaded();
        }

        private void MainMenuClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadDefaultPage();
        }
    }
}
