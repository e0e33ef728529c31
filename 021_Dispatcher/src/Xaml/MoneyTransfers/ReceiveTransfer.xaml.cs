/*
 * Code-behind for the receive-transfer page: construction sets the client service payment method
 * to the phone-less transfer id and replaces the default Next command with one that opens the SMS
 * entry page. That page receives a dictionary overriding two header keys with resource ids, and a
 * confirm command that forwards its parameter to the shared Validate command.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для ReceiveTransfer.xaml
    /// </summary>
    public partial class ReceiveTransfer
    {
        public ReceiveTransfer()
            : base()
        {
            InitializeComponent();

            // Set during construction, so the payment method changes as soon as the page is built,
            // before any user action.
            ClientService.PaymentMethod = PaymentMethod.PhoneLessTransfer.GetId();

            // Assigned after InitializeComponent, this local value replaces the Validate default
            // from the property metadata.
            NextCommand = new RelayCommand(ExecuteNext);
        }

        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand",
            typeof(ICommand), typeof(ReceiveTransfer),
            new PropertyMetadata(WindowCommands.LoadPreviousPage, Controls.Base.BaseContentControl.PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand",
            typeof(ICommand), typeof(ReceiveTransfer),
            new PropertyMetadata(WindowCommands.Validate, Controls.Base.BaseContentControl.PropertyChangedCallback));

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        private void ExecuteNext(object o)
        {
            // The values are resource ids converted to text, so each overridden key resolves to
            // the integer value of the named resource as a string.
            var headerOverridingDict = new Dictionary<string, string>()
            {
                {"2475", ((int)ResourceBindingUids.OperationConfirmation).ToString()},
                {"sub_header", ((int)ResourceBindingUids.SmsConfirmPage_SubHeader_MoneyTransferReceive).ToString()}
            };

            // Wrapping Validate in a new RelayCommand passes the confirm parameter through
            // unchanged to the shared validation.
            UIDispatcher.LoadMoneyTransfersSmsEnterPage(new RelayCommand(obj => WindowCommands.Validate.Execute(obj)),
                null, false, headerOverridingDict, false);
        }
    }
}
