/*
 * Success page after a transfer. It reads "card_number" from the user variables into a DetailsData
 * for binding. It also keeps a separate masked string for display, while CardNumber holds the
 * unmasked value.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Primitive;
using Dispatcher.Xaml.NCP.ViewModels;
using Utilities.ExtensionHelpers;
using Utilities;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Interaction logic for TransferSentSuccessfully.xaml
    /// </summary>
    public partial class TransferSentSuccessfully : Page
    {
        public TransferSentSuccessfully()
        {
            InitializeComponent();

            // If "card_number" is absent, the null-conditional leaves Value null, and
            // CardNumberText ends up null as well.
            CardNumber = new DetailsData
            {
                Key = "card_number",
                Value = UserVariables["card_number"]?.ToString()
            };
            // HidePan masks the number with '•' for display.
            CardNumberText = CardNumber?.Value?.HidePan('•', false);
        }

        /// <summary>
        /// Changes to CardNumber are routed through BaseContentControl.PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty CardNumberProperty =
           DependencyProperty.Register("CardNumber", typeof(DetailsData), typeof(TransferSentSuccessfully), new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));

        public DetailsData CardNumber
        {
            get { return (DetailsData)GetValue(CardNumberProperty); }
            set { SetValue(CardNumberProperty, value); }
        }

        private string _cardNumberText;

        public string CardNumberText
        {
            get { return _cardNumberText; }
            set
            {
                // An equal value returns early, so no redundant change notification is raised.
                if (_cardNumberText == value)
                    return;
                _cardNumberText = value;
                NotifyPropertyChanged("CardNumberText");
            }
        }
    }
}
