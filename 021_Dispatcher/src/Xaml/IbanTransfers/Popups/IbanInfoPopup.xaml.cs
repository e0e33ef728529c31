/*
 * Popup that shows a linked IBAN, its phone and its transfer limits from a LinkedIbanLimitsData
 * object. Every displayed property reads through IbanData and falls back to a default when
 * IbanData is null, which is why the setter re-announces all of them. Closing the popup and a
 * timeout both return to the default page. The change button marks the client session as an IBAN
 * change and opens the IBAN entry page.
 */
using Dispatcher.Commands;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.CityId;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.IbanTransfers.Popups
{
    /// <summary>
    /// Логика взаимодействия для IbanInfoPopup.xaml
    /// </summary>
    public partial class IbanInfoPopup : PopupBox
    {
        private LinkedIbanLimitsData _ibanData;
        public LinkedIbanLimitsData IbanData
        {
            get { return _ibanData; }
            set
            {
                // Assigning the same object again skips the notifications.
                if (_ibanData == value)
                    return;
                _ibanData = value;
                // Each derived property below reads from IbanData and has no notification of its
                // own, so all of them must be re-announced here.
                NotifyPropertyChanged(nameof(IbanData));
                NotifyPropertyChanged(nameof(CityIdStatus));
                NotifyPropertyChanged(nameof(AmountPerQuarter));
                NotifyPropertyChanged(nameof(AvailableAmountPerQuarter));
                NotifyPropertyChanged(nameof(AmountPerDay));
                NotifyPropertyChanged(nameof(CountPerDay));
                NotifyPropertyChanged(nameof(Phone));
                NotifyPropertyChanged(nameof(IBAN));
                NotifyPropertyChanged(nameof(AllowChangeIban));
                NotifyPropertyChanged(nameof(ShowLimits));
            }
        }
        public CityIdStatus CityIdStatus => IbanData?.CityIdStatus ?? CityIdStatus.NotDefined;
        public decimal AmountPerQuarter => IbanData?.AmountPerQuarter ?? 20_000;
        /// <summary>
        /// With no data, AmountPerQuarter gives 20 000 and the available amount equals it, so the
        /// popup shows the whole quarter as still available.
        /// </summary>
        public decimal AvailableAmountPerQuarter => IbanData?.AvailableAmountPerQuarter ?? AmountPerQuarter;
        public decimal AmountPerDay => IbanData?.AmountPerDay ?? 5_000;
        public decimal CountPerDay => IbanData?.CountPerDay ?? 4;
        public string Phone => IbanData?.Phone;
        public string IBAN => IbanData?.IBAN;
        public bool AllowChangeIban => IbanData?.AllowChangeIban ?? false;
        public bool ShowLimits => IbanData?.ShowLimits ?? false;

        public IbanInfoPopup()
        {
            InitializeComponent();
        }

        public IbanInfoPopup(LinkedIbanLimitsData data) : this()
        {
            IbanData = data;
        }

        public override void TimerTimeout()
        {
            base.TimerTimeout();
            UIDispatcher.LoadDefaultPage();
        }

        private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowCommands.CloseDialogWindow.Execute(null);
            UIDispatcher.LoadDefaultPage();
        }

        private void ChangeIbanClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // IbanEnter checks this variable to decide whether to store the number as "new_iban"
            // and whether Back goes to the main menu.
            ClientService.SetValue("is_change_iban_process", "1", Garvifen.BusinessObjects.VariableType.Client);
            UIDispatcher.LoadIbanTransfersIbanEnterPage();
        }
    }
}
