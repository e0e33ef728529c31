using System.Globalization;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal.ViewModels
{
    /// <summary>
    /// The client enters the sum to pay for one utility of the communal bill, then goes back to
    /// the bill. A utility with a sum above zero is ticked for payment.
    /// </summary>
    public class EnterAmountPageViewModel : PageVM, IInitializableModel
    {
        public EnterAmountPageViewModel(CommunalUtility communalUtility)
        {
            CommunalUtility = communalUtility;
            NextCommand = new RelayCommand(o => UIDispatcher.GoToPreviousPage(), o => Amount > 0);
        }

        public CommunalUtility CommunalUtility { get; }

        public ICommand NextCommand { get; }

        public decimal? Amount
        {
            get => CommunalUtility.PayAmount;
            set
            {
                CommunalUtility.PayAmount = value;
                CommunalUtility.UtilityToPay = value > 0;
                NotifyPropertyChanged(nameof(Amount));
                NotifyPropertyChanged(nameof(AmountText));
            }
        }

        private string _amountText;

        /// <summary>
        /// The sum as it is typed, kept as typed so that the next digit adds to it; before any key
        /// the utility's sum. Text that is not a number clears the sum.
        /// </summary>
        public string AmountText
        {
            get => _amountText ?? Amount?.ToString("0.00", CultureInfo.CurrentCulture) ?? string.Empty;
            set
            {
                _amountText = value;
                Amount = decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out var amount) ? amount : (decimal?)null;
            }
        }

        public void Initialize()
        {
            NotifyPropertyChanged(nameof(Amount));
            NotifyPropertyChanged(nameof(AmountText));
        }
    }
}
