/*
 * Lets the user pick a passport or an ID card and enter its number, then stores the number in
 * client service variables and starts requisites validation. PassportType selects which input
 * counts and is changed through the SelectDocType command. NextCommand can execute only while the
 * input for the selected type is complete. The properties raise change notifications only when
 * their value actually changes.
 */
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.DocumentShare.Data;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.DocumentShare
{
    public partial class SharePassportPage
    {
        private PassportType _passportType;
        private ICommand _selectDocType;
        private ICommand _nextCommand;

        public SharePassportPage()
        {
            // The commands are created before InitializeComponent, so they already exist while the
            // XAML content is built.
            SelectDocType = new RelayCommand(SelectDocTypeExecute);
            NextCommand = new RelayCommand(NextCommandExecute, NextCommandCanExecute);

            InitializeComponent();

            // The passport's series and number take the service's settings for their two parts,
            // as IbanEnter's IBAN does; Next waits until both are complete.
            string Setting(string name) => ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "TbxPassportEnter", name);
            TbxPassportEnter.FirstInputDisplayPattern = Setting("FirstInputDisplayPattern");
            TbxPassportEnter.FirstInputProcessMask = Setting("FirstInputProcessMask");
            TbxPassportEnter.FirstInputCompleteMask = Setting("FirstInputCompleteMask");
            TbxPassportEnter.SecondInputDisplayPattern = Setting("SecondInputDisplayPattern");
            TbxPassportEnter.SecondInputProcessMask = Setting("SecondInputProcessMask");
            TbxPassportEnter.SecondInputCompleteMask = Setting("SecondInputCompleteMask");
        }

        public SharePassportPage(PassportType passportType)
            : this()
        {
            PassportType = passportType;
        }

        public PassportType PassportType
        {
            get
            {
                return _passportType;
            }

            set
            {
                if (_passportType == value)
                {
                    return;
                }

                _passportType = value;
                NotifyPropertyChanged("PassportType");
            }
        }

        public ICommand SelectDocType
        {
            get
            {
                return _selectDocType;
            }

            set
            {
                if (_selectDocType == value)
                {
                    return; 
                }

                _selectDocType = value;
                NotifyPropertyChanged("SelectDocType");
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand;
            }

            set
            {
                if (_nextCommand == value)
                {
                    return; 
                }

                _nextCommand = value;
                NotifyPropertyChanged("NextCommand");
            }
        }

        private void SelectDocTypeExecute(object parameter)
        {
            // Only a boxed PassportType is accepted; any other parameter, including a string
            // naming a member, is ignored.
            if (!(parameter is PassportType))
            {
                return;
            }

            var value = (PassportType) parameter;
            PassportType = value;
        }

        private void NextCommandExecute(object parameter)
        {
            // For a passport the number comes from the two-part input and any earlier ID-card flag
            // is removed; for an ID card the flag is set to "1".
            if (PassportType == PassportType.Passport)
            {
                ClientService["internal_passport"] = TbxPassportEnter.Text;
                ((IClientServiceConvertible)ClientService).Variables.RemoveVariable("internal_passport_is_id_card");
            }
            else if (PassportType == PassportType.IdCard)
            {
                ClientService["internal_passport"] = TbxIdCardEnter.Text;
                ClientService["internal_passport_is_id_card"] = "1";
            }

            ((IClientServiceConvertible)ClientService).Variables.RemoveVariable("passport_enter_required");
            // For any other PassportType no number is written, yet passport_enter_required is
            // still removed and validation still starts.
            ModuleContext.RequisitesValidator.BeginValidate(null);
        }

        private bool NextCommandCanExecute(object parameter)
        {
            // Every type other than Passport is checked against the ID-card input.
            return (PassportType == PassportType.Passport) ? TbxPassportEnter.IsComplete : TbxIdCardEnter.IsComplete;
        }
    }
}
