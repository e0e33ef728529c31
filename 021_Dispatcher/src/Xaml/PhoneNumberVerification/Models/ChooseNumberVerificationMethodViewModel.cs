/*
 * View model for choosing how to verify the client's phone number. One command opens the FinTel
 * number entry page. Inserting a card starts an NFC card verification that keeps the validation
 * screen open.
 */
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.MonoPushIdentification;
using Interfaces;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.PhoneNumberVerification.Models
{
    public class ChooseNumberVerificationMethodViewModel : PageVM
    {
        private ICommand _goToPhoneVerification;
        /// <summary>
        /// False only when the current item has IdentificationOfClientWithAnExceededLimit set to
        /// "1". With no manager or no item the comparison becomes null != true, so the button stays
        /// enabled.
        /// </summary>
        public bool BackButtonEnabled => ClientServiceManager?.CurrentItem?.HasVariable("IdentificationOfClientWithAnExceededLimit", "1") != true;

        public ICommand GoToPhoneVerification
        {
            get => _goToPhoneVerification;
            set
            {
                if (value == _goToPhoneVerification)
                    return;

                _goToPhoneVerification = value;
                NotifyPropertyChanged("GoToPhoneVerification");
            }
        }

        public ChooseNumberVerificationMethodViewModel()
        {
            GoToPhoneVerification = new RelayCommand(GoToPhoneVerificationExecute);

            // BackButtonEnabled is computed and has no setter, so its change is raised here by
            // hand.
            NotifyPropertyChanged("BackButtonEnabled");
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            UIDispatcher.VerificationByCardCardReaderOnCardInserted(e, cardData =>
            {
                RequisitesValidator.BeginValidate(new ValidationParam("verify_nfc_card") { DoNotCloseValidationScreen = true });
            }, true);
        }

        private void GoToPhoneVerificationExecute(object parameter)
        {
            UIDispatcher.LoadFinTelNumberEnterPage();
        }
    }
}
