using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// The client's profile: name and e-mail, read from the client cache and saved on the server.
    /// </summary>
    public class EditProfilePageViewModel : PersonalAreaBaseViewModel, IInitializableModel
    {
        private string _name;
        private string _email;

        public EditProfilePageViewModel()
        {
            SaveCommand = new RelayCommand(SaveExecute);
        }

        public RelayCommand SaveCommand { get; }

        public string Name
        {
            get => _name;
            set
            {
                // An equal value raises no PropertyChanged. Loading unchanged data therefore does
                // not re-notify the bindings.
                if (_name == value) return;
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (_email == value) return;
                _email = value;
                NotifyPropertyChanged(nameof(Email));
            }
        }

        public void Initialize()
        {
            // With no cached data for the token, Name and Email become null and the form shows
            // empty.
            var data = ClientCache.GetValue(PersonalAreaSession.Token);
            Name = data?.Name;
            Email = data?.Email;
        }

        private void SaveExecute(object o)
        {
            // The fields are sent as typed. Null or empty values are not checked here.
            var request = new EditClientRequest { Name = Name, Email = Email };
            WrapToLoadingWindow(() => ApiClient.EditClient(request), result =>
            {
                // No reply and an error reply both show the mapped message and keep the page open
                // with its typed values.
                if (result == null || result.Error)
                {
                    UIDispatcher.ShowTextMessageBox(KioskApiErrorHandler.GetApiErrorMessageUid(result?.ErrorInfo));
                    return;
                }

                // The main page reads the profile from the server again.
                ClientCache.Clear();
                UIDispatcher.LoadPage(PersonalAreaPages.MainPage);
            });
        }
    }
}
