using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AppConfigurator;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Enums;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Handlers;
using Dispatcher.Validation;
using Dispatcher.Xaml;
using Interfaces;
using Interfaces.UI;
using Interfaces.UI.Interfaces;
using log4net;
using Newtonsoft.Json;
using Utilities;
using Mouse = System.Windows.Input.Mouse;
using System.Windows.Threading;
using Utilities.ExtensionHelpers;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Timer = System.Timers.Timer;
using Page = Dispatcher.Controls.Page;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Класс предоставляет методы для навигции по приложению
    /// </summary>
    public static partial class UIDispatcher
    {
        #region Инициализация\деинициализация таймера смещения

        /// <summary>
        /// Ключ события начала работы таймера сдвига страницы.
        /// </summary>
        const string StartShiftTimerActionName = "Запуск таймера зсуву сторінки.";

        /// <summary>
        /// Размер смещения окна в пикселах за один шаг.
        /// </summary>
        static int _windowShiftSize => ModuleContext.Settings.UISettings.ShiftScreenContentSize;

        /// <summary>
        /// Таймер, отвечающий за смещение основного окна
        /// </summary>
        static Timer _windowShiftTimer;

        /// <summary>
        /// Происходит ли в данный момент смещение окна?
        /// </summary>
        public static bool WindowShiftTimerEnabled => _windowShiftTimer.Enabled;

        /// <summary>
        /// Инициализация таймера, ответственного за смещение основного окна.
        /// </summary>
        public static void InitWindowShiftTimer()
        {
            // Both sources are watched: UISettings for changes to single properties,
            // SettingsManager for replacement of the whole Settings object.
            ModuleContext.Settings.UISettings.PropertyChanged += UISettingsChanged;
			ModuleContext.SettingsManager.PropertyChanged += UISettingsChanged;

			StartShiftTimer();
		}

		/// <summary>
		/// Деинициализация таймера, ответственного за смещение основного окна.
		/// </summary>
		public static void DeinitWindowShiftTimer()
        {
            // Unsubscribes before stopping so a settings change arriving afterwards cannot start
            // the timer again.
            ModuleContext.Settings.UISettings.PropertyChanged -= UISettingsChanged;
			ModuleContext.SettingsManager.PropertyChanged -= UISettingsChanged;
            
			StopShiftTimer();
		}
        
		private static void UISettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Restarts on any change to the three shift settings, or when the whole Settings
            // object is replaced, so the new interval and size take effect at once.
            // StartShiftTimer also stops the timer when shifting is now disabled.
            if (new[] { nameof(ModuleContext.Settings), nameof(ModuleContext.Settings.UISettings.EnableShiftScreenContent), nameof(ModuleContext.Settings.UISettings.ShiftScreenContentSize), nameof(ModuleContext.Settings.UISettings.ShiftScreenContentInterval) }.Contains(e.PropertyName))
                StartShiftTimer();
        }

        /// <summary>
        /// Запустить таймер смещения основного окна.
        /// </summary>
        public static void StartShiftTimer()
        {
            // Stopping first also detaches the Elapsed handler, so a restart never attaches
            // ShiftWindow twice. It also resets the margin, so every restart begins from an
            // unshifted screen.
            if (_windowShiftTimer.Enabled)
                StopShiftTimer();

            if (ModuleContext.Settings.UISettings.EnableShiftScreenContent && IsStartOrDefaultPage)
            {
                // The setting is in seconds and the timer takes milliseconds: 30 gives 30000.
                // System.Timers.Timer rejects an interval of zero or less with an
                // ArgumentException.
                _windowShiftTimer.Interval = ModuleContext.Settings.UISettings.ShiftScreenContentInterval * 1000;
                _windowShiftTimer.Elapsed += ShiftWindow;
                _windowShiftTimer.Start();
            }
        }

        /// <summary>
        /// Остановить выполнение таймера смещения основного окна.
        /// </summary>
        public static void StopShiftTimer()
        {
            _windowShiftTimer.Stop();
            _windowShiftTimer.Elapsed -= ShiftWindow;
            // Called with no thickness, so the margin returns to zero and the screen is not left
            // shifted after the timer stops.
            ShiftWindow();
        }

        static void SetWindowShiftTimer()
        {
            // Keeps the shift running only while the start or default page is shown, so other
            // pages are never displayed offset.
            if (WindowShiftTimerEnabled && !IsStartOrDefaultPage)
                StopShiftTimer();
            else if (!WindowShiftTimerEnabled && IsStartOrDefaultPage)
                StartShiftTimer();
        }

        static void ShiftWindow(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread. The next thickness is computed inside the
            // UI-thread call because it reads the margin of a WPF element.
            Run.OnUiThread(null, () => { ShiftWindow(GetNextThickness()); });
        }

        static void ShiftWindow(Thickness? thickness = null)
        {
            Run.OnUiThread(null, () => { MainWindow.MainContainer.Margin = thickness ?? new Thickness(); });
        }

        /// <summary>
        /// Walks the shift in a cycle, one side at a time, always toward the negative: no margin,
        /// then Left, Top, Right, Bottom, then Left again. With a size of 5 the margins go
        /// (0,0,0,0), (-5,0,0,0), (0,-5,0,0), (0,0,-5,0), (0,0,0,-5), then (-5,0,0,0). Bottom is
        /// checked first so the cycle wraps from Bottom back to Left.
        /// </summary>
        static Thickness GetNextThickness()
        {
            var margin = MainWindow.MainContainer.Margin;

            if (margin.Bottom != 0)
                return new Thickness(-1 * _windowShiftSize, 0, 0, 0);

            if (margin.Left != 0)
                return new Thickness(0, -1 * _windowShiftSize, 0, 0);

            if (margin.Top != 0)
                return new Thickness(0, 0, -1 * _windowShiftSize, 0);

            if (margin.Right != 0)
                return new Thickness(0, 0, 0, -1 * _windowShiftSize);
            else
                return new Thickness(-1 * _windowShiftSize, 0, 0, 0);
        }
        #endregion

        #region Страницы

        public const string ServicesPage = "Services";
        public const string DefaultPage = "UIStart";
        public const string FinalPaymentPage = "MultiplyServices/PaymentSummary";
        public const string FinalTicketPage = "Ticket/TicketSummary";
        public const string FinalErrorPaymentPage = "MultiplyServices/PaymentSummaryError";
        public const string MultipleServicesPage = "MultiplyServices/MultiplyServices";
        public const string ServiceFinallyPage = "MultiplyServices/ServiceFinally";
        public const string MultiplyServicesShowPage = "MultiplyServices/MultiplyServicesShow";
        public const string IdentityStartPage = "SkinIdentityStartPage";
        public const string SearchServicePage = "Search/SearchPage";
        public const string GenericPage = "Generic/GenericPage";
        public const string VerificationStart = "Verification/StartPage";
        public const string VerificationChooseMethod = "Verification/ChooseMethod";
        public const string VerificationFailedAttempt = "Verification/FailedAttempt";
        public const string VerificationSuccess = "Verification/SuccessPage";
        public const string OneServiceCashReceivePage = "MultiplyServices/OneServiceReceive";
        public const string MultiplyServices = "MultiplyServices/MultiplyServices";
        public const string MultipleServicesCashReceivePage = "MultiplyServices/MultiplyServicesReceive";
        public const string ChoosePaymentMethodPage = "MultiplyServices/ChoosePaymentMethod";
        public const string PaymentBatchListPage = "PaymentBatch/PaymentsList";

        public static readonly string[] ClearPages;
        private static readonly string[] FinalPages;
        public static readonly string[] NotCloseValidationWindowPages;
        public static readonly string[] MoneyReceivePages;
        public static readonly string[] PagesNotForHistory;
        public static readonly string[] ServicesMenuPages;

        /// <summary>How long input stays blocked after a page is loaded, so one touch cannot land on two pages.</summary>
        private const int PressWaitMilliseconds = 500;

        static UIDispatcher()
        {
            Logger = LogManager.GetLogger("UIDispatcher");

            // Loading one of these pages ends the customer's session (see IsClearPage).
            ClearPages = new[] { DefaultPage, ServicesPage, IdentityStartPage, Xaml.PersonalArea.Helpers.PersonalAreaPages.MainPage };
            FinalPages = new[] { FinalPaymentPage, FinalTicketPage, FinalErrorPaymentPage, ServiceFinallyPage };
            NotCloseValidationWindowPages = new string[0];
            MoneyReceivePages = new[] { OneServiceCashReceivePage, MultipleServicesCashReceivePage };
            // The service menu pages are loaded as objects; their x:Name is the page name.
            ServicesMenuPages = new[] { "ServiceMenuAuthorizationPage", "ServiceMenuBasePage", "ServiceMenuCardRegistrationPage" };
            PagesNotForHistory = ServicesMenuPages.Concat(FinalPages).Concat(new[] { DefaultPage }).ToArray();

            PressWaitTimer = new Timer(PressWaitMilliseconds) { AutoReset = false };
            PressWaitTimer.Elapsed += PressWaitTimerTick;
            MessageBoxTimer = new Timer { AutoReset = false };
            MessageBoxTimer.Elapsed += MessageBoxTimerOnTick;
            MessageBoxForPopupTimer = new Timer { AutoReset = false };
            MessageBoxForPopupTimer.Elapsed += MessageBoxTimerForPopupOnTick;

            _BlurLocker = new object();
            _actionAfterLoadDefaultPage = new List<ActionItem>();
            _actionAfterLoadDefaultPageLocker = new object();
            _onCardInserted = new AutoResetEvent(true);
            _loadFinalPageByNcpIdEvent = new ManualResetEvent(true);
            CardreaderCloseDialogWindowTypes = new HashSet<Type>();
            PageLoadingHistory = new Stack<KeyValuePair<string, string>>();
            _virtualTokenBinsHelper = new VirtualTokenBinsHelper();

            if (!IsInDesignMode)
                SkinManager = new SkinManager();
        }

        #endregion

        public static void ShowAdditionalService(object sender, EventArgs e)//открывается тока по клику на кнопку добавить рез. подтверждение
        {
            // The change selector opens unless the context has a change service and the current
            // item does not allow the maximum without client confirmation. In that case the
            // full-change dialog opens instead.
            if (!ModuleContext.ClientServiceContext.ContainsChangeService
                || (ModuleContext.ClientServiceContext.ContainsChangeService && ModuleContext.ClientServiceManager.CurrentItem.UseMaxWithoutClientConfirmation)) //если сдача - разрешен рез. платеж, переходим на стр. выбора
                Commands.ServiceCommands.LoadChangeSelectorWindowCommand.Execute();
            else
                Commands.ServiceCommands.OpenFullChangeDialogWindow.Execute();  //если сдача, без рез, открываем диалоговое окно
        }

        private static Interfaces.ClientService.IClientServiceManager ClientServiceManager => ModuleContext.ClientServiceManager;

        #region Поля и проперти

        private static Interfaces.IAdProvider _adProvider;
        /// <summary>
        /// Resolved on first use and kept afterwards. A null result is not stored, so it is
        /// resolved again on the next access.
        /// </summary>
        private static Interfaces.IAdProvider AdProvider => _adProvider ?? (_adProvider = DependencyManager.Resolve<Interfaces.IAdProvider>());

        private static Interfaces.DB.IDBKioskData kioskData;
        private static Interfaces.DB.IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<Interfaces.DB.IDBKioskData>());

        /// <summary>
        /// Нужно ли передавать срок действия карты через NFC ридер
        /// </summary>
        public static bool SendCardExpirationDateViaNfcReader
        {
            get
            {
                if (!_sendCardExpirationDateViaNfcReader.HasValue)
                {
                    // Returns false without caching, so a later access retries once KioskData can
                    // be resolved.
                    if (KioskData == null)
                        return false;

                    _sendCardExpirationDateViaNfcReader = KioskData.GetKioskProperty(KioskPropertyKeys.UseNFCReaderForDialog) == "1";
                }

                return _sendCardExpirationDateViaNfcReader.Value;
            }
        }
        static bool? _sendCardExpirationDateViaNfcReader;


        /// <summary>
        /// Нужно ли передавать токен реквестора
        /// </summary>
        public static bool SendTokenRequestor
        {
            get
            {
                if (!_sendTokenRequestor.HasValue)
                {
                    if (KioskData == null)
                        return false;

                    _sendTokenRequestor = KioskData.GetKioskProperty(KioskPropertyKeys.UseNFCReaderForRedirectByPrefix) == "1";
                }

                return _sendTokenRequestor.Value;
            }
        }
        static bool? _sendTokenRequestor;


        /// <summary>
        /// Бины-токенов в "сыром" виде.
        /// </summary>
        static string TokenBinsListRaw
        {
            get
            {
                // The value "-1" marks a setting not yet loaded. Any other stored value is
                // returned without another lookup.
                if (_tokenBinsListRaw != "-1")
                    return _tokenBinsListRaw;

                if (KioskData == null)
                    return string.Empty;

                _tokenBinsListRaw = KioskData.GetKioskProperty(KioskPropertyKeys.TokenBinsList);
                return _tokenBinsListRaw;
            }
        }
        static string _tokenBinsListRaw;


        /// <summary>
        /// Нужно ли подтверждать идентификцию клиента, полученную с помощью NFC-ридера
        /// </summary>
        public static bool AllowClientConfirmationViaNfс
        {
            get
            {
                if (_allowClientConfirmationViaNfс == null)
                {
                    if (KioskData == null)
                        return false;

                    _allowClientConfirmationViaNfс = KioskData.GetKioskProperty(KioskPropertyKeys.AllowSNFClientIdentDefCardConfirm) == "1";
                }

                return _allowClientConfirmationViaNfс.Value;
            }
        }
        private static bool? _allowClientConfirmationViaNfс; 


        /// <summary>
        /// Наличие подключённой NFC карты
        /// </summary>
        public static bool NfcFound
        {
            get
            {
                // Both the device setting and a detected reader are required. A null reader gives
                // false.
                return ModuleContext.SettingsManager.Settings.DeviceSettings.UseNfcReader && ModuleContext.NfcReader?.ІsFound == true;
            }
        }

        /// <summary>
        /// Бины-токенов в списке
        /// </summary>
        static List<string> TokenBinsList
        {
            get
            {
                try
                {
                    if (_tokenBinsList != null)
                        return _tokenBinsList;

                    // An empty setting gives a new empty list each time and is not cached, so it
                    // is looked up again on the next access.
                    if (string.IsNullOrEmpty(TokenBinsListRaw))
                        return new List<string>();

                    // Splits on ',' and ';', drops empty entries, then trims. "111, 222;;" becomes
                    // ["111", "222"].
                    _tokenBinsList = (TokenBinsListRaw?.Split(',', ';')?.Where(x => !string.IsNullOrEmpty(x))?.Select(x => x.Trim()))?.ToList() ?? new List<string>();
                    return _tokenBinsList;
                }
                catch (Exception ex)
                {
                    Logger.Error("Помилка під час завантаження бінів токенів.", ex);
                    // On failure the error is logged and an empty list is returned uncached, so
                    // the next access tries again.
                    return new List<string>();
                }
            }
        }
        static List<string> _tokenBinsList;


        /// <summary>
        /// Перечень ID платежных методов в базе на которых возможна идентификация клиента в Казначе по терминалу
        /// </summary>
        public static List<int> NcpPaymentMethodsWithClientIdentification
        {
            get
            {
                try
                {
                    if (_ncpPaymentMethodsWithClientIdentification != null)
                        return _ncpPaymentMethodsWithClientIdentification;

                    var paymentMethodsRaw = KioskData.GetKioskProperty(KioskPropertyKeys.NcpPaymentMethodsWithClientIdentification);

                    if (string.IsNullOrEmpty(paymentMethodsRaw))
                        return new List<int>();

                    // Entries that do not parse become -1 and are dropped by the > 0 filter, which
                    // also removes zero and negative IDs. "3, x;0;7" becomes [3, 7].
                    _ncpPaymentMethodsWithClientIdentification = (paymentMethodsRaw?.Split(',', ';')?.Select(x =>
                    {
                        int result;
                        return int.TryParse(x.Trim(), out result) ? result : -1;
                    })?.Where(x => x > 0))?.ToList() ?? new List<int>();

                    return _ncpPaymentMethodsWithClientIdentification;
                }
                catch (Exception ex)
                {
                    Logger.Error("Помилка під час завантаження списку ьезготівкових методів оплати на яких дозволено ідентифікацію клієнта.", ex);
                    return new List<int>();
                }
            }
        }
        static List<int> _ncpPaymentMethodsWithClientIdentification;


        /// <summary>
        /// Правила проверки необходимости подтверждать ФИО клиента из карты
        /// </summary>

        static string CheckNeedConfirmFullNameAlg
        {
            get
            {
                // The value "-1" marks a setting not yet loaded, as for TokenBinsListRaw.
                if (_checkNeedConfirmFullNameAlg != "-1")
                    return _checkNeedConfirmFullNameAlg;

                if (KioskData == null)
                    return string.Empty;

                _checkNeedConfirmFullNameAlg = KioskData.GetKioskProperty(KioskPropertyKeys.CheckNeedConfirmFullNameAlg);
                return _checkNeedConfirmFullNameAlg;
            }
        }
        static string _checkNeedConfirmFullNameAlg;


        /// <summary>
        /// Нужно ли отправлять события про не распознный бин виртуальной карты?
        /// </summary>
        static bool SendUnknownVirtualTokenBinEvents
        {
            get
            {
                // Only a true result is cached. A false result is read from kiosk data again on
                // every access. With no KioskData the answer is true and is not stored.
                if (_sendUnknownVirtualTokenBinEvents)
                    return _sendUnknownVirtualTokenBinEvents;

                if (KioskData == null)
                    return true;

                _sendUnknownVirtualTokenBinEvents = KioskData.GetKioskProperty(KioskPropertyKeys.UnknownVirtualTokenBinEventPriority).GetValueOrDefault<int>(1) == 1;
                return _sendUnknownVirtualTokenBinEvents;
            }
        }

        static bool _sendUnknownVirtualTokenBinEvents;

        /// <summary>
        /// Если клиент не согласен с тем, что написанно в извещении от звонка, звоним ли мы второй раз.
        /// </summary>
        public static bool SendSMSIfDisagreeWithCall
        {
            get
            {
                // The ?? binds looser than ==, so the stored value is reused once set. When
                // KioskData is null the comparison is false, and that false is cached, unlike the
                // other flags here.
                _sendSMSIfDisagreeWithCall = _sendSMSIfDisagreeWithCall ?? KioskData?.GetKioskProperty(KioskPropertyKeys.SendSMSIfDisagreeWithCall) == "1";
                return _sendSMSIfDisagreeWithCall.Value;
            }
        }

        static bool? _sendSMSIfDisagreeWithCall;

        #region Таймер
        private static TimerTimeout TimerControl => MainWindow.TimerTimeout;

        public static bool IsTimerDisplayed => TimerControl.IsTimerDisplayed;

        private static void PressWaitTimerTick(object sender, EventArgs e)
        {
            Run.OnUiThread(null, () =>
            {
                PressWaitTimer.Stop();
                // Restores input to the main window once the press wait has passed. The timer is
                // stopped first so this runs only once per wait.
                MainWindow.IsHitTestVisible = true;
            });
        }

        private static void MessageBoxTimerOnTick(object sender, EventArgs eventArgs)
        {
            Run.OnUiThread(null, () =>
            {
                var timer = sender as DispatcherTimer;
                timer?.Stop();

                // The dialog content is told about the timeout before the dialog closes, so it can
                // react while still on screen.
                if (PopupContent is ITimeoutNotifiable control)
                {
                    control.TimerTimeout();
                }

                // Restarts the page timer, which was left stopped while the dialog was open,
                // before the dialog closes.
                TimerControl.StartTimer();
                CloseDialogWindow();
            });
        }

        private static void MessageBoxTimerForPopupOnTick(object sender, EventArgs eventArgs)
        {
            Run.OnUiThread(null, () =>
            {
                var timer = sender as DispatcherTimer;
                timer?.Stop();

                if (PopupForPopupContent is ITimeoutNotifiable control)
                {
                    control.TimerTimeout();
                }

                TimerControl.StartTimer();
                CloseDialogWindowForPopup();
            });
        }

        public static void OnTimerTimeout()
        {
            Run.OnUiThread(null, () =>
            {
                // The page timer is stopped first so it cannot fire again while the timeout
                // handlers navigate away. Both the content's DataContext and the page are
                // notified.
                TimerControl.StopTimer();
                (ScreenContent.DataContext as ITimeoutNotifiable)?.TimerTimeout();

                ((ITimeoutNotifiable)ScreenPage)?.TimerTimeout();
            });
        }

        private static readonly Timer PressWaitTimer;
        private static readonly Timer MessageBoxTimer;

        private static readonly Timer MessageBoxForPopupTimer;
        #endregion

        #region дизайн
        /// <summary>
        /// Evaluated once, when the type is initialised.
        /// </summary>
        public static bool IsInDesignMode { get; } = System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());
        #endregion

        /// <summary>
        /// Предыдущая загруженная страница
        /// </summary>
        public static string PreviousPage
        {
            get
            {
                // With empty history there is no previous page. Otherwise the top entry is read
                // without being removed.
                if (!PageLoadingHistory.Any())
                    return null;

                return PeekPageFromHistory(out string name);
            }
        }

        /// <summary>
        /// Текущая страница
        /// </summary>
        public static string CurrentPage { get; set; }

        /// <summary>
        /// Текущая страница === стартовая
        /// </summary>
        public static bool IsStartPage => string.Equals(CurrentPage, StartPage);


        /// <summary>
        /// Текущая страница отличается от стартовой
        /// </summary>
        public static bool IsNotStartPage => !IsStartPage;

        /// <summary>
        /// После загрузки новой страницы, заморозить её на установленное время, после чего вернуться обратно.
        /// </summary>
        public static bool NeedFreezeNextPage { get; set; }

        /// <summary>
        /// Загружена default-страница?
        /// </summary>
        public static bool IsDefaultPage => string.Equals(CurrentPage, DefaultPage);

        /// <summary>
        /// Текущая страница - стартовая или дефолтная.
        /// </summary>
        public static bool IsStartOrDefaultPage => IsStartPage || IsDefaultPage;

        /// <summary>
        /// Текущая страница - одна из страниц выбора услуги по категориям.
        /// </summary>
        public static bool IsServiceMenuPage => ServicesMenuPages.Any(x => x == CurrentPage);

        /// <summary>
        /// Контент текущей страницы
        /// </summary>
        public static FrameworkElement ScreenContent
        {
            get { return screenContent; }
            set
            {
                // The type name of the outgoing content is recorded before it is replaced. It
                // stays null when nothing was shown before.
                PreviousPageName = screenContent?.GetType().Name;
                screenContent = value;
                MainWindow.ScreenContent.Content = value;
                ModuleContext.UiManager?.NotifyScreenContentChanged();
            }
        }

        /// <summary>
        /// Окно, в котором загружаются все страницы приложения
        /// </summary>
        public static UIWindow MainWindow => mainWindow ?? (mainWindow = Application.Current.MainWindow as UIWindow);

        /// <summary>
        /// Идентификатор скина стартовой страницы
        /// </summary>
        public static string StartPage
        {
            get
            {
                var page = SkinManager.ActiveStartPage;
                // Falls back to the services page when the active skin defines no start page.
                return string.IsNullOrEmpty(page) ? ServicesPage : page;
            }
        }

        /// <summary>
        /// Текущая страница
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once InconsistentNaming
        public static Interfaces.UI.Interfaces.IPage ScreenPage => ScreenContent as Interfaces.UI.Interfaces.IPage;

        public static string PreviousPageName { get; private set; }

        /// <summary>
        /// Контент диалогового окна
        /// </summary>
        public static UIElement PopupContent
        {
            get { return popupContent; }
            set
            {
                // Properties are inherited before the content is shown in the dialog area.
                if (value != null)
                    InheritPropsPageFromMainWindow(value);

                popupContent = value;
                MainWindow.PopupGrayer.Content = value;

                // Clearing the dialog also clears the blur flag and removes the blur without
                // adding to history.
                if (value == null)
                {
                    _isPopupBlured = false;
                    BlurWindow(false, false);
                }
            }
        }

        public static UIElement PopupForPopupContent
        {
            get { return popupForPopupContent; }
            set
            {

                popupForPopupContent = value;
                MainWindow.PopupForPopup.Content = value;

                // Clearing the nested popup removes only the blur over the outer dialog.
                if (value == null)
                {
                    BlurPopup(false, false);
                }
            }
        }

        /// <summary>
        /// Менеджер скинов для данного приложения
        /// </summary>
        public static SkinManager SkinManager { get; }

        /// <summary>
        /// Текущее значение таймера
        /// </summary>
        public static int CurrentTimerTimeout => TimerControl.CurrentInterval;

        private static UIWindow mainWindow;

        private static readonly log4net.ILog Logger;

        //идентификатор страницы, отображаемой в основном окне
        private static FrameworkElement screenContent;

        //идентификатор страницы, отображаемой в диалоговом окне
        private static UIElement popupContent;
        private static UIElement popupForPopupContent;

        private static bool _isPopupBlured;

        /// <summary>The dialog shown with indepententWindow (or closeOnFinalPageLoad false): page loads leave it open.</summary>
        private static UIElement _popupKeptOnPageLoad;
        private static object _BlurLocker;

        private static List<ActionItem> _actionAfterLoadDefaultPage;
        private static object _actionAfterLoadDefaultPageLocker;

        private static AutoResetEvent _onCardInserted;
        private static ManualResetEvent _loadFinalPageByNcpIdEvent;

        public static IAnimatableKeyboard ActiveKeyBoard;

        private static readonly HashSet<Type> CardreaderCloseDialogWindowTypes;

        public static EventHandler DialogWindowClosed;

        private static readonly Stack<KeyValuePair<string, string>> PageLoadingHistory;

        private static readonly VirtualTokenBinsHelper _virtualTokenBinsHelper;

        #endregion

        private static readonly BarcodeScannerHandler barcodeScannerHandler;

        #region хелперы

        private static void HideKeyboard()
        {
            if (ActiveKeyBoard != null)
            {
                ActiveKeyBoard.HideControl();
                // The reference is cleared so a second call does nothing and does not unblur the
                // window again.
                ActiveKeyBoard = null;

                BlurWindow(false, false);
            }
        }

        public static Uri GetServiceLogoImage(int? serviceId)
        {
            // A null id means the service of the current client item.
            return ModuleContext.ServiceDictionary.GetValue<Uri>(serviceId ?? ModuleContext.ClientServiceManager.CurrentItem.ServiceId, "LogoImage");
        }
        #endregion

        #region Закрытие и открытие диалоговых окон
        /// <summary>
        /// Закрывает диалоговое окно
        /// </summary>
        public static void CloseDialogWindow()
        {
            // A validation screen stays open while validation is still awaited. Closing is
            // ignored, not deferred.
            if (PopupContent is ValidationScreen && ClientServiceManager.InWaitValidation)
                return;

            Run.OnUiThread(null, () =>
            {
                try
                {
                    var requiredReloadPage = false;
                    // The timeout timer is stopped first so it cannot fire and close the dialog a
                    // second time during this close.
                    MessageBoxTimer.Stop();
                    var closingControl = PopupContent as ICloseNotifiable;
                    if (closingControl != null)
                    {
                        // WindowClosing runs while the dialog is still shown. WindowClosed runs
                        // last, after hiding and any page reload.
                        closingControl.WindowClosing();
                    }
                    
                    // Only a BaseContentControl that asks for a close event raises
                    // DialogWindowClosed, and only such a control can request a page reload.
                    if (popupContent is BaseContentControl contentControl && contentControl.NeedInvokeCloseEvent)
                    {
                        DialogWindowClosed?.Invoke(popupContent, EventArgs.Empty);
                        requiredReloadPage = contentControl.NeedReloadAfterClosePopup;
                    }

                    if (ScreenPage is Interfaces.UI.Interfaces.IPage page && page.ShowTimer)
                    {
                        StartTimer();
                    }
                    // The nested popup is closed before the outer dialog is hidden, so it never
                    // outlives its parent.
                    CloseDialogWindowForPopup(true);
                    MainWindow.HideDialogMessage();
                    if (requiredReloadPage)
                    {
                        // Reloads after the dialog is hidden so the refreshed page is not covered
                        // by the closed popup.
                        LoadPage(CurrentPage, reloadPage: true);
                    }

                    if (closingControl != null)
                    {
                        closingControl.WindowClosed();
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn("Неопознанная ошибка при вызове CloseDialogWindow", e);
                }
            });
        }

        public static void CloseDialogWindowForPopup(bool needStartPageTimer = true)
        {
            Run.OnUiThread(null, () =>
            {
                try
                {
                    var requiredReloadPage = false;
                    MessageBoxForPopupTimer.Stop();
                    var closingControl = PopupForPopupContent as ICloseNotifiable;
                    if (closingControl != null)
                    {
                        closingControl.WindowClosing();
                    }

                    if (PopupForPopupContent is BaseContentControl contentControl && contentControl.NeedInvokeCloseEvent)
                    {
                        DialogWindowClosed?.Invoke(PopupForPopupContent, EventArgs.Empty);
                        requiredReloadPage = contentControl.NeedReloadAfterClosePopup;
                    }

                    // The timer is restarted only when the outer dialog is itself a page showing a
                    // timer. Callers can suppress this with needStartPageTimer.
                    if (popupContent is IPage page && page.ShowTimer && needStartPageTimer)
                    {
                        StartTimer();
                    }

                    MainWindow.HidePopupDialogMessage();
                    if (requiredReloadPage)
                    {
                        LoadPage(CurrentPage, reloadPage: true);
                    }

                    if (closingControl != null)
                    {
                        closingControl.WindowClosed();
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn("Неопознанная ошибка при вызове CloseDialogWindowForPopup", e);
                }
            });
        }
        #endregion

        #region Управление контентом основного окна и переход по страницам
        /// <summary>
        /// Загрузка страницы "Выбор услуги"
        /// </summary>
        public static void LoadServicesPage()
        {
            LoadPage(ServicesPage, false, false, true, null, needCloseDialogWindow: true);
        }

        /// <summary>
        /// Загрузка стартовой страницы
        /// 
        /// </summary>
        public static void LoadStartPage()
        {
            // Client state from the previous session is cleared before the start page loads, so
            // the next client starts without it.
            ModuleContext.ClientServiceManager.LastEnteredPhone = null;
            ModuleContext.ClientServiceManager.SkipCardBinsCheck = false;

            //на всякий случай сносим переменные с авторизации на дефолт
            ModuleContext.ClientServiceManager.GlobalVariables.RemoveVariable("UnknownBinOnDefaultService");

            Run.OnUiThread(null, () =>
            {
                // The dialog is closed as part of loading, so no popup from the previous session
                // stays over the start page.
                LoadPage(StartPage, false, false, true, null, needCloseDialogWindow: true);
            });
        }

        /// <summary>
        /// StartPage is evaluated on each call, so a skin change is taken into account.
        /// </summary>
        public static bool IsClearPage(string pageName) => string.Equals(pageName, StartPage) || ClearPages.Contains(pageName);

        public static bool IsClearClientContext(string pageName) => string.Equals(pageName, StartPage) || string.Equals(pageName, DefaultPage) || string.Equals(pageName, ServicesPage);

        /// <summary>
        /// Загрузка страницы во фрейм основного окна с учётом истории переходов
        /// </summary>
        /// <param name="pageName">Имя страницы, которую надо отобразить во фрейме</param>
        /// <param name="isBackProcess">Переход к предыдущей странице</param>
        /// <param name="reloadPage">Принудительно перезагрузить страницу</param>
        /// <param name="showTimer">Отображать ли таймер</param>
        /// <param name="overrideUids">Переопределенные значения видимости объектов страницы</param>
        /// <param name="actionAfterLoad">Заглушка для вставки кода после полной отрисовки страници</param>
        /// <param name="needCloseDialogWindow">Закрывать ли диал</param>
        /// <param name="fromHistory">The page being left stays in the history, so going back returns to it; false leaves it out</param>
        /// <param name="shouldShowPreviousLastPageInSequence">The page being left is the one Back shows again (it goes on the history); false leaves it out</param>
        public static void LoadPage(string pageName, bool isBackProcess = false, bool reloadPage = false, bool showTimer = true, Dictionary<string, string> overrideUids = null, Action actionAfterLoad = null, bool needCloseDialogWindow = true, bool fromHistory = true,
            bool shouldShowPreviousLastPageInSequence = true)
        {
            Run.OnUiThread(null, () =>
            {
                // Send is the highest dispatcher priority, so the page load runs ahead of work
                // already queued on the UI thread.
                LoadPageInner(pageName, (uri) => (Page)Application.LoadComponent(uri), isBackProcess, reloadPage, showTimer, overrideUids, actionAfterLoad, needCloseDialogWindow, fromHistory && shouldShowPreviousLastPageInSequence);
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Loads a page from a dialog flow (the refund pages). disableCurrentPopUp says whether the
        /// dialog shown now is closed before the load; addHistory whether the page being left goes on
        /// the history; handover closes the dialog once the new page is on screen, so the dialog hands
        /// the client over to the page. The flags are nullable so that a call with three plain bools
        /// (isBackProcess, reloadPage, showTimer) still binds to the overload above; these names are
        /// given by name.
        /// </summary>
        public static void LoadPage(string pageName, bool? disableCurrentPopUp, bool? addHistory, bool? handover)
        {
            LoadPage(pageName, isBackProcess: addHistory == false, actionAfterLoad: handover == true ? CloseDialogWindow : (Action)null,
                needCloseDialogWindow: disableCurrentPopUp != false);
        }

        /// <param name="needBackResult">The page being left stays in the history, so going back returns to it</param>
        /// <param name="isDataContext">The parameter is also the page's DataContext (pages bound to their model)</param>
        public static void LoadPage<T>(string pageName, T pageParameter, bool isBackProcess = false, bool reloadPage = false, bool showTimer = true, Dictionary<string, string> overrideUids = null,
            bool needBackResult = true, bool isDataContext = false) where T : class
        {
            Run.OnUiThread(null, () =>
            {
                LoadPageInner(pageName, (uri) =>
                {
                    // The root element of the XAML must be a ParameterizedPage<T>, otherwise the
                    // cast throws. The parameter is set before the page is handed to
                    // LoadPageInner.
                    var page = (ParameterizedPage<T>)Application.LoadComponent(uri);
                    page.PageParameter = pageParameter;
                    if (isDataContext)
                    {
                        page.DataContext = pageParameter;
                    }
                    return page;
                }, isBackProcess, reloadPage, showTimer, overrideUids, pushToHistory: needBackResult);
            });
        }

        /// <summary>
        /// Loads a page with no parameter. needBackResult: the page being left stays in the
        /// history, so going back returns to it. isDataContext tells that the page is bound to its
        /// own view model; with no parameter there is nothing more to set. overrideUids is an
        /// IDictionary so that calls of the main overload keep binding to it.
        /// </summary>
        public static void LoadPage(string pageName, bool isBackProcess, bool needBackResult, bool isDataContext, IDictionary<string, string> overrideUids)
        {
            LoadPage(pageName, isBackProcess, overrideUids: overrideUids as Dictionary<string, string>, fromHistory: needBackResult);
        }

        /// <summary>
        /// Loads a page; loadInNextPageStack: the page being left goes on the history stack, so
        /// going back returns to it.
        /// </summary>
        public static void LoadPage(string pageName, bool isBackProcess, bool loadInNextPageStack, IDictionary<string, string> overrideUids)
        {
            LoadPage(pageName, isBackProcess, overrideUids: overrideUids as Dictionary<string, string>, fromHistory: loadInNextPageStack);
        }
        #endregion
    }
}
