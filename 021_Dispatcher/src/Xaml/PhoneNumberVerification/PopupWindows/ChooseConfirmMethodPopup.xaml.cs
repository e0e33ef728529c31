/*
 * Lets the client choose how to confirm their phone number: a call to them, a call they place
 * themselves, or a code sent to Telegram. The choice is offered through either fixed buttons or
 * buttons supplied by the server. Each choice sets the ForceCnsMethodUsed global flag and the
 * force_cns_method user variable, then calls the Action the caller assigned. Closing without a
 * choice runs NotSelectAction or closes the dialog. When hide_used_cns_method_buttons is "1",
 * methods whose used-variable is present are hidden, and handler errors are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using log4net;
using Garvifen.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopupWindows
{
    /// <summary>
    /// Логика взаимодействия для ChooseConfirmMethodPopup.xaml
    /// </summary>
    public partial class ChooseConfirmMethodPopup : PopupBox
    {
        protected static readonly ILog Logger = LogManager.GetLogger("ChooseConfirmMethodPopup");
        private IDBKioskData kioskData;

        /// <summary>
        /// Контекст клиентского сервиса
        /// </summary>
        public IClientServiceContext ClientServiceContext => ModuleContext.ClientServiceContext;

        /// <summary>
        /// Resolved from the dependency container on first use and kept for this instance.
        /// </summary>
        protected IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

        /// <summary>
        /// Конструктор
        /// </summary>
        public ChooseConfirmMethodPopup(bool isFirtsSelect = false, bool useCallButton = true)
        {
            // Flags and commands are set before InitializeComponent, since these properties raise
            // no change notification.
            IsFirstSelect = isFirtsSelect;
            // The caller can only narrow the call button. For example, passing true still yields
            // false when hiding is on and CallCnsUsed is already present.
            UseCallButton = useCallButton && AllowCallBtn;
            SendCodeInTelegramCommand = new RelayCommand(SendCodeInTelegramExecute);
            CallMeCommand = new RelayCommand(CallMeExecute);
            CallYourselfCommand = new RelayCommand(CallYourselfCommandExecute);
            SelectCommand = new RelayCommand(SelectCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);

            LoadButtons();
            InitializeComponent();
        }

        private IList<Variable> _globalVariables;

        /// <summary>
        /// глобальные переменные
        /// </summary>
        public IList<Variable> GlobalVariables => _globalVariables ?? (_globalVariables = ClientServiceManager.GlobalVariables);

        private static bool? _useCallYourself;

        /// <summary>
        /// Использовать вариант звонка самому
        /// </summary>
        protected bool UseCallYourself
        {
            get
            {
                if (_useCallYourself == null)
                {
                    // Any value other than "0", including null, enables the option. It is cached
                    // statically, so the first answer holds for every later popup.
                    _useCallYourself = KioskData?.GetKioskProperty(KioskPropertyKeys.КнопкаЗателефонуюсамКнопковий) != "0";
                }

                return _useCallYourself.Value;
            }
        }

        private static bool? _useCallYourselfBtnMessage;

        /// <summary>
        /// Текст сообщения на кнопке "звонка самому"
        /// </summary>
        public bool UseCallYourselfBtnMessage
        {
            get
            {
                if (_useCallYourselfBtnMessage == null)
                {
                    // Only an exact "1" turns this on; null or any other value gives false. It is
                    // also cached statically.
                    _useCallYourselfBtnMessage = KioskData?.GetKioskProperty(KioskPropertyKeys.ПовідомленняНаКнопціЗателефонуюСам) == "1";
                }

                return _useCallYourselfBtnMessage.Value;
            }
        }

        /// <summary>
        /// SendCodeInTelegramCommand
        /// </summary>
        public ICommand SendCodeInTelegramCommand { get; private set; }

        /// <summary>
        /// CallMeCommand
        /// </summary>
        public ICommand CallMeCommand { get; private set; }

        /// <summary>
        /// CallYourselfCommand
        /// </summary>
        public ICommand CallYourselfCommand { get; private set; }

        /// <summary>
        /// CloseCommand
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Ид кнопок
        /// </summary>
        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Действие при выборе метода ПН "Позвоните на телефон"
        /// </summary>
        public Action CallMeAction { get; set; }

        /// <summary>
        /// Действие при выборе метода ПН "Я позвоню сам"
        /// </summary>
        public Action CallYourselfAction { get; set; }

        /// <summary>
        /// Действие при выборе метода ПН "Отправить код в Telegram"
        /// </summary>
        public Action SendCodeInTelegramAction { get; set; }

        /// <summary>
        /// Действие при не выборе метода ПН
        /// </summary>
        public Action NotSelectAction { get; set; }

        /// <summary>
        /// Первый выбор, если не была произведена верификации кода
        /// </summary>
        public bool IsFirstSelect { get; set; }

        /// <summary>
        /// Использовать кнопку вызова
        /// </summary>
        public bool UseCallButton { get; set; }

        /// <summary>
        /// Флаг для скрытия кнопки "Зателефоную сам"
        /// </summary>
        public bool UseCallYourselfButton => UseCallYourself && AllowCallYourselfBtn;

        private bool _useRemouteBtns;
        /// <summary>
        /// Используем кнопки с сервера
        /// </summary>
        public bool UseRemouteBtns
        {
            get { return _useRemouteBtns; }
            set
            {
                // Returning early on an unchanged value avoids a redundant change notification.
                if (_useRemouteBtns == value)
                {
                    return;
                }

                _useRemouteBtns = value;
                NotifyPropertyChanged("UseRemouteBtns");
            }
        }

        /// <summary>
        /// Проверяем, можем ли использовать кнопку "Чекати на дзвінок"
        /// </summary>
        protected bool AllowCallBtn => !HideUsedCnsMethodButtons || !GlobalVariables.HasVariable("CallCnsUsed");

        /// <summary>
        /// Проверяем, можем ли использовать кнопку "Я зателефоную сам"
        /// </summary>
        protected bool AllowCallYourselfBtn => !HideUsedCnsMethodButtons || !GlobalVariables.HasVariable("CallYourselfUsed");

        private bool? _hideUsedCnsMethodButtons;

        /// <summary>
        /// Флаг исключения уже использованных спосоов подтверждения
        /// </summary>
        protected bool HideUsedCnsMethodButtons
        {
            get
            {
                if (_hideUsedCnsMethodButtons == null)
                {
                    // This is true only when the global variable exists and equals "1", and it is
                    // cached per instance on first read. While it is false, AllowCallBtn and
                    // AllowCallYourselfBtn allow their buttons whatever the CallCnsUsed and
                    // CallYourselfUsed variables hold.
                    _hideUsedCnsMethodButtons = GlobalVariables.TryGetVariable("hide_used_cns_method_buttons", out string v) && v == "1";
                }

                return _hideUsedCnsMethodButtons.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Кнопки с бэка
        /// </summary>
        public List<Garvifen.BusinessObjects.ClientCns.CnsButton> ClientCnsButtons => ClientServiceContext?.ClientCnsButtons?.Buttons;

        private void LoadButtons()
        {
            // Server-supplied buttons are switched on only when the context holds at least one. A
            // null context, a null list or an empty list leaves the fixed buttons, and nothing
            // here sets the flag back to false.
            if (ClientCnsButtons?.Any() ?? false)
            {
                UseRemouteBtns = true;
            }
        }

        /// <summary>
        /// Отправка кода в Telegram
        /// </summary>
        private void SendCodeInTelegramExecute(object args)
        {
            try
            {
                Logger.Info("Клієнт обрав відіправити код в Telegram.");
                // Marks that a forced method was chosen and records which one in the user
                // variables before handing control to the caller's action. The other two handlers
                // repeat these steps with their own method key.
                ClientServiceManager.GlobalVariables.SetValue("ForceCnsMethodUsed", true);
                Context.ModuleContext.ClientServiceContext.UserVariables["force_cns_method"] = "telegram_cns_method";
                SendCodeInTelegramAction?.Invoke();
            }
            catch (Exception e)
            {
                // Any exception is logged and not rethrown, including one thrown by the assigned
                // action.
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Выбор звонка на телефон
        /// </summary>
        private void CallMeExecute(object args)
        {
            try
            {
                Logger.Info("Клієнт обрав виклик на мобыльний.");
                ClientServiceManager.GlobalVariables.SetValue("ForceCnsMethodUsed", true);
                Context.ModuleContext.ClientServiceContext.UserVariables["force_cns_method"] = "call_me_cns_method";
                CallMeAction?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Выбор звонка самому
        /// </summary>
        private void CallYourselfCommandExecute(object args)
        {
            try
            {
                Logger.Info("Клієнт обрав зателефоную сам.");
                ClientServiceManager.GlobalVariables.SetValue("ForceCnsMethodUsed", true);
                Context.ModuleContext.ClientServiceContext.UserVariables["force_cns_method"] = "call_yourself_cns_method";
                CallYourselfAction?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Обработка выбора метода подтверждения с сервера
        /// </summary>
        private void SelectCommandExecute(object args)
        {
            try
            {
                // Arguments that are not a CnsButton, and icon types other than these three, do
                // nothing. Each handled type runs the same path as its fixed button, so server
                // buttons set the same flag and user variable.
                if (args is Garvifen.BusinessObjects.ClientCns.CnsButton btn)
                {
                    switch (btn?.IconType)
                    {
                        case Garvifen.BusinessObjects.ClientCns.CnsButtonIconType.Call:
                            CallMeExecute(null);
                            break;
                        case Garvifen.BusinessObjects.ClientCns.CnsButtonIconType.CallYourself:
                            CallYourselfCommandExecute(null);
                            break;
                        case Garvifen.BusinessObjects.ClientCns.CnsButtonIconType.SendCode:
                            SendCodeInTelegramExecute(null);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Закрытие окна выбора метода ПН (User не выбрал метод)
        /// </summary>
        private void CloseCommandExecute(object args)
        {
            try
            {
                Logger.Info("Клієнт не вказав метод підтвердження.");
                // When a NotSelectAction is set, closing is left to it. Without one, the popup
                // closes the dialog window itself.
                if (NotSelectAction != null)
                {
                    NotSelectAction?.Invoke();
                }
                else
                {
                    UIDispatcher.CloseDialogWindow();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
