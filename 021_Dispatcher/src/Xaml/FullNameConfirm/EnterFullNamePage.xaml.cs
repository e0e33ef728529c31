/*
 * Page where the client types a full name, prefilled from the stored payer surname, first name and
 * patronymic. Next writes the parts and the joined name into UserVariables and clears
 * need_enter_full_name. It then runs the caller's OnNext or, when none is set, starts the
 * full-name validation.
 */
using System.Linq;
using System.Windows;
using Utilities;
using Utilities.ExtensionHelpers;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Helpers.Router;
using Dispatcher.Xaml.FullNameConfirm.Base;

namespace Dispatcher.Xaml.FullNameConfirm
{
    /// <summary> Логика взаимодействия для EnterFullNamePage.xaml </summary>
    public partial class EnterFullNamePage : ConfirmEnterPageBase
    {
        protected readonly log4net.ILog Logger = log4net.LogManager.GetLogger("BaseContentControl");

        public EnterFullNamePage()
        {
            InitializeComponent();
            InitFullNameInput(NameEnter, NameEnterSingle, KeyBoard, UserVariables["payer_surname"].SafeString(), UserVariables["payer_first_name"].SafeString(), UserVariables["payer_patronymic"].SafeString());
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            var parts = GetEnteredFullNameParts(NameEnter, NameEnterSingle);
            // Parts are ordered surname, first name, patronymic, and only their HideMiddle forms
            // reach the log.
            string[] maskedFullName = parts?.Select(x => x.HideMiddle()).ToArray();
            
            Logger.Info($"Клієнт ввів ПІБ ({string.Join(" ", maskedFullName)}).");
            UserVariables["payer_fio"] = GetEnteredFullName(NameEnter, NameEnterSingle);

            UserVariables["payer_surname"] = parts[0];
            UserVariables["payer_first_name"] = parts[1];
            UserVariables["payer_patronymic"] = parts[2];

            Variables.Remove($"need_enter_full_name");

            // A caller-supplied OnNext replaces the default validation request.
            if (OnNext != null)
            {
                OnNext();
            }
            else
            {
                RequisitesValidator.BeginValidate(new Garvifen.BusinessObjects.Validation.ValidationParam("validate_client_full_name") { DoNotCloseValidationScreen = true, });
            }
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Клієнт натиснув назад.");
            // OnBack runs before the previous page is loaded.
            OnBack?.Invoke();
            WindowCommands.LoadPreviousPage.Execute(null);
        }
    }
}
