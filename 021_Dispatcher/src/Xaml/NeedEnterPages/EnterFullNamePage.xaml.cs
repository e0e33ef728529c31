using System;
using System.Linq;
using System.Windows;
using Dispatcher.Commands;
using static Dispatcher.Commands.WindowCommands;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using log4net;
using Garvifen.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.NeedEnterPages
{
    /// <summary>
    /// Логика взаимодействия для EnterFullNamePage.xaml
    /// </summary>
    public partial class EnterFullNamePage : Page
    {
        /// <summary>
        /// Действие, выполняющееся после ввода ФИО
        /// </summary>
        public Action OnNext { get; set; }

        /// <summary>
        /// Действие, выполняющееся при нажатии кнопки назад
        /// </summary>
        public Action OnBack { get; set; }

        /// <summary>
        /// Действие, выполняющейся после закрытия окна
        /// </summary>
        public Action OnClose { get; set; }

        /// <summary>
        /// Ловец логов
        /// </summary>
        protected readonly ILog Logger = LogManager.GetLogger("BaseContentControl");

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public EnterFullNamePage()
        {
            InitializeComponent();

            // Prefills the inputs from the surname, first name and patronymic already stored in
            // UserVariables.
            FullNameInputSwitcher.Init(this, NameEnter, NameEnterSingle, KeyBoard,
                UserVariables["payer_surname"].SafeString(),
                UserVariables["payer_first_name"].SafeString(),
                UserVariables["payer_patronymic"].SafeString());
        }

        #endregion

        /// <summary>
        /// Нажатие на кнопку далее
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Параметры события</param>
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            // Indexes 0 to 2 are read below, so the parts must hold at least three entries.
            var typeFio = FullNameInputSwitcher.GetParts(NameEnter, NameEnterSingle);
            // Each part is masked, so the log gets the masked parts, not the entered name.
            var maskedFio = typeFio?.Select(x => x.HideMiddle());
            Logger.Info($"Клієнт ввів ПІБ ({string.Join(" ", maskedFio)}).");
            // Stores both the full name and its three separate parts.
            UserVariables["payer_fio"] = FullNameInputSwitcher.GetFullName(NameEnter, NameEnterSingle);
            UserVariables["payer_surname"] = typeFio[0];
            UserVariables["payer_first_name"] = typeFio[1];
            UserVariables["payer_patronymic"] = typeFio[2];
            // The flag is removed before the continuation runs, so anything OnNext or validation
            // reads no longer sees it.
            Variables.Remove("need_enter_full_name");
            // When the caller gives no continuation, the page falls back to starting requisite
            // validation.
            if (OnNext != null)
            {
                OnNext();
            }
            else
            {
                RequisitesValidator.BeginValidate();
            }
        }

        /// <summary>
        /// Нажатие на кнопку назад
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Параметры события</param>
        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            Logger.Info($"Клієнт натиснув назад.");
            // The caller's callback runs before the dialog closes, and the dialog closes even when
            // no callback is set.
            OnBack?.Invoke();

            WindowCommands.CloseDialogWindow.Execute(null);
        }

        /// <summary>
        /// Нажатие на кнопку закрыть
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Параметры события</param>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info($"Клієнт натиснув закрити.");
            // Same order as Back: the callback runs first, then the dialog always closes.
            OnClose?.Invoke();

            WindowCommands.CloseDialogWindow.Execute(null);
        }
    }
}
