/*
 * Logs the client in with the typed password and the phone number held by the base view model. On
 * success it records the phone in the session and opens the main page.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class LoginPageViewModel: PersonalAreaBaseViewModel
    {
        private string _password;

        public LoginPageViewModel()
        {
            this.LoginRelayCommand = new RelayCommand(this.Execute);
        }
        
        public string Password
        {
            get => _password;
            set
            {
                // Assigning the same value again raises no change notification.
                if (_password == value) return;
                _password = value;
                this.NotifyPropertyChanged(nameof(this.Password));
            }
        }

        public RelayCommand LoginRelayCommand { get; }

        private void Execute(object obj)
        {
            // Both values are read into locals before the lambda, so the request uses what was
            // entered when the command ran.
            var password = this.Password;
            var phone = SanitizePhoneNumber(ClientPhoneNumber);
            
            PageVM.WrapToLoadingWindow(() => ApiClient
                .Login(new LoginRequest
                {
                    Password = password,
                    PhoneNumber = phone,
                }),
                () =>
                {
                    // The session gets ClientPhoneNumber as entered, not the sanitized form sent
                    // in the request.
                    PersonalAreaSession.ClientPhoneNumber = ClientPhoneNumber;
                    UIDispatcher.LoadPage(PersonalAreaPages.MainPage);
                });
        }
    }
}
