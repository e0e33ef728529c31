/*
 * Collects a name for a new payment template and passes it to the template creation page through
 * the session. ClientServiceManager is cleared when the page model is built, and CanExecute
 * decides when NextCommand is enabled.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// Логіка: PaymentTemplateNamePageViewModel
    /// </summary> 
    public class PaymentTemplateNamePageViewModel : PersonalAreaBaseViewModel
    {
        private string _name;

        public RelayCommand NextCommand { get; set; }

        public PaymentTemplateNamePageViewModel()
        {
            ClientServiceManager.Clear();

            NextCommand = new RelayCommand((_) =>
            {
                Execute(_);
            }, (_) =>
            {
                return CanExecute(_);
            });
        }

        private bool CanExecute(object obj)
        {
            // A null Name gives a null length, which compares as false, so the command needs at
            // least three characters: "Gas" passes, "TV" does not.
            return Name?.Length >= 3;
        }

        private void Execute(object obj)
        {
            // The name is stored in the session before navigation, because the LoadPage call below
            // is not given it.
            PersonalAreaSession.TemplateName = Name;

            UIDispatcher.LoadPage(PersonalAreaPages.CreatePaymentTemplatePage, false, false, true, null, null, true);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }
    }

}
