/*
 * Completes a personal-area registration. The user enters a name, email and verification code, and
 * RegisterFinishCodeCommand sends them to the API through the loading-window wrapper. On
 * completion the shared phone number is written to the session and the main page opens.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// Логіка: RegisterFinishPageViewModel
    /// </summary> 
    public class RegisterFinishPageViewModel : PersonalAreaBaseViewModel
    {
        private string _name;
        private string _email;
        private string _verificationCode;
        public RelayCommand RegisterFinishCodeCommand { get; set; }

        public RegisterFinishPageViewModel()
        {
            // No can-execute check is given, so the command can run while the fields are still
            // null.
            RegisterFinishCodeCommand = new RelayCommand((_) =>
            {
                Execute(_);
            });
        }

        private void Execute(object obj)
        {
            WrapToLoadingWindow(
                   longTermFunc: () =>
                   {
                       // The request always sends consent to personal data processing as true,
                       // with the local time of the call as its date, together with the entered
                       // fields.
                       return ApiClient.RegisterFinish(new RegisterFinishRequest
                       {
                           Email = Email,
                           Name = Name,
                           PersonalDataProcessingAgree = true,
                           PersonalDataProcessingAgreeDate = System.DateTime.Now,
                           VerificationCode = VerificationCode
                       });
                   }, completeCallback: () =>
                   {
                       // ClientPhoneNumber is the static value shared by all personal-area page
                       // models, which each constructor fills from the session.
                       PersonalAreaSession.ClientPhoneNumber = ClientPhoneNumber;

                       UIDispatcher.LoadPage(PersonalAreaPages.MainPage, false, false, true, null, null, true);
                   });
        }
        public string Name
        {
            get { return _name; }
            set
            {
                // Equal values return early, so bindings are notified only on a real change; Email
                // and VerificationCode follow the same pattern.
                if (_name == value)
                    return;
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public string Email
        {
            get { return _email; }
            set
            {
                if (_email == value)
                    return;
                _email = value;
                NotifyPropertyChanged("Email");
            }
        }
        public string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                if (_verificationCode == value)
                    return;
                _verificationCode = value;
                NotifyPropertyChanged("VerificationCode");
            }
        }

    }
}
