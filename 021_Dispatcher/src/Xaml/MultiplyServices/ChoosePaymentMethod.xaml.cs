/*
 * Builds the list of payment-method buttons a kiosk customer can choose from, and turns a choice
 * into the next navigation step. The list comes from a JSON item list in kiosk properties, or from
 * built-in defaults. It is filtered by a whitelist, by each item's IsEnabled and by per-method
 * kiosk flags, then sorted by Priority; the flags and the item list are cached in static fields. A
 * Checked event from a PaymentMethodButton stores the method id on the page and in
 * ClientServiceContext, and ProcessPaymentMethodSelection decides where to go. After loading, the
 * buttons are collected from ButtonHost and a method may be chosen automatically, waiting on the
 * POS button when POS is the only option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls;
using Dispatcher.Context;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.PaymentMethodButtons;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ViewModels.PaymentMethod;
using Interfaces.DB;
using Interfaces.DB.Enums;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using Utilities.ExtensionHelpers;
using Keyboard = System.Windows.Input.Keyboard;
using PaymentMethod = Garvifen.BusinessObjects.Payments.PaymentMethod;
using PaymentMethodExtensions = Utilities.ExtensionHelpers.PaymentMethodExtensions;
using SettingsConfig;

namespace Dispatcher.Xaml.MultiplyServices
{
    public partial class ChoosePaymentMethod
    {
        #region Property Bindings
        /// <summary>
        /// Id of the chosen method as returned by GetId(), not the enum value itself; 0 until
        /// something is chosen.
        /// </summary>
        private int _paymentMethod;

        public bool IsWelvitoMethodEnabled
        {
            get
            {
                // The cached value lives in a static field, so the kiosk property is read at most
                // once per process, not once per page instance.
                if (_isWelvitoMethodEnabled != null)
                    return _isWelvitoMethodEnabled.Value;

                string isSetEncryptedManualInputCards = _dbKioskData.GetKioskProperty(KioskPropertyKeys.WelvitoMethod);
                // The result is false only when the property is exactly "0"; null, empty or any
                // other text such as "1" or "no" enables the method.
                _isWelvitoMethodEnabled = !string.IsNullOrEmpty(isSetEncryptedManualInputCards) && isSetEncryptedManualInputCards == "0" ? false : true;

                return _isWelvitoMethodEnabled.Value;
            }
        }

        public bool IsCity24QrMethodEnabled
        {
            get
            {
                if (_isCity24QrMethodEnabled != null)
                    return _isCity24QrMethodEnabled.Value;

                string isCity24QrMethodEnabled = _dbKioskData.GetKioskProperty(KioskPropertyKeys.City24QrPaymentMethod);
                // Same rule as WELVITO: only "0" disables, and the result is cached statically for the
                // process lifetime.
                _isCity24QrMethodEnabled = !string.IsNullOrEmpty(isCity24QrMethodEnabled) && isCity24QrMethodEnabled == "0" ? false : true;

                return _isCity24QrMethodEnabled.Value;
            }
        }

        public bool IsMonobankQrMethodEnabled
        {
            get
            {
                if (_isMonobankQrMethodEnabled != null)
                    return _isMonobankQrMethodEnabled.Value;

                string isMonobankQrMethodEnabled = _dbKioskData.GetKioskProperty(KioskPropertyKeys.MonobankQrPaymentMethod);
                _isMonobankQrMethodEnabled = !string.IsNullOrEmpty(isMonobankQrMethodEnabled) && isMonobankQrMethodEnabled == "0" ? false : true;

                return _isMonobankQrMethodEnabled.Value;
            }
        }

        public bool IsZalletiaNetworkQrMethodEnabled
        {
            get
            {
                if (_isZalletiaNetworkQrMethodEnabled != null)
                    return _isZalletiaNetworkQrMethodEnabled.Value;

                string isZalletiaNetworkQrMethodEnabled = _dbKioskData.GetKioskProperty(KioskPropertyKeys.ZalletiaNetworkQrPaymentMethod);
                _isZalletiaNetworkQrMethodEnabled = !string.IsNullOrEmpty(isZalletiaNetworkQrMethodEnabled) && isZalletiaNetworkQrMethodEnabled == "0" ? false : true;

                return _isZalletiaNetworkQrMethodEnabled.Value;
            }
        }

        public bool IsNbuQrPaymentMethodButtonEnabled
        {
            get
            {
                if (_isNbuQrPaymentMethodButtonEnabled != null)
                    return _isNbuQrPaymentMethodButtonEnabled.Value;

                string isNbuQrPaymentMethodButtonEnabled = _dbKioskData.GetKioskProperty(KioskPropertyKeys.IsNbuQrPaymentMethod);
                _isNbuQrPaymentMethodButtonEnabled = !string.IsNullOrEmpty(isNbuQrPaymentMethodButtonEnabled) && isNbuQrPaymentMethodButtonEnabled == "0" ? false : true;

                return _isNbuQrPaymentMethodButtonEnabled.Value;
            }
        }

        /// <summary>
        /// Replaced as a whole by LoadMethods rather than edited in place, so change notification
        /// is raised by hand after each replacement.
        /// </summary>
        public ObservableCollection<PaymentMethodItem> PaymentMethods { get; private set; }

        /// <summary>
        /// When _paymentMethodButtons is still null (before Page_Loaded) this yields null, and ??=
        /// leaves the cache empty, so a later read searches again.
        /// </summary>
        public PosPaymentMethodButton PosButton => _posButton ??=
            _paymentMethodButtons?.FirstOrDefault(b => b is PosPaymentMethodButton) as PosPaymentMethodButton;

        /// <summary>
        /// Same lazy lookup as PosButton: it stays null until Page_Loaded has collected the buttons
        /// and a cash button is among them.
        /// </summary>
        public CashPaymentMethodButton CashButton => _cashButton ??=
            _paymentMethodButtons?.FirstOrDefault(b => b is CashPaymentMethodButton) as CashPaymentMethodButton;

        public List<PaymentMethodItem> PaymentMethodItems
        {
            get
            {
                // Static cache shared by every instance, so a changed PaymentMethods property is
                // not seen until the process restarts.
                if (_paymentMethodItems != null)
                    return _paymentMethodItems;

                var paymentMethodsData = _dbKioskData.GetKioskProperty(KioskPropertyKeys.PaymentMethods);

                // A missing or empty property falls back to _defaultButtons, which are then cached
                // as if they had been read from settings.
                if (string.IsNullOrEmpty(paymentMethodsData))
                    return _paymentMethodItems = _defaultButtons;

                try
                {
                    // Entries keep whatever Method, Priority and IsEnabled the JSON gives;
                    // LoadMethods still removes methods outside AvailablePaymentMethods.
                    _paymentMethodItems = JsonConvert.DeserializeObject<List<PaymentMethodItem>>(paymentMethodsData);
                }
                catch (Exception e)
                {
                    Logger.Error("Помилка при завантаженні налаштувань кнопок методів оплати. Використовуються налаштування за замовчуванням.", e);
                    // Bad JSON is logged and replaced by the defaults, so the page still shows
                    // buttons instead of failing.
                    return _paymentMethodItems = _defaultButtons;
                }

                return _paymentMethodItems;
            }
        }

        private readonly SettingsManager _settingsManager = DependencyManager.Resolve<SettingsManager>();
        private readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();
        #endregion

        #region Private Fields
        /// <summary>
        /// Whitelist: items from settings whose Method is not in this set never get a button, even
        /// when they are marked enabled.
        /// </summary>
        protected HashSet<PaymentMethod> AvailablePaymentMethods = new HashSet<PaymentMethod>
        {
            Garvifen.BusinessObjects.Payments.PaymentMethod.Cash,
            Garvifen.BusinessObjects.Payments.PaymentMethod.NbuQrCode,
            Garvifen.BusinessObjects.Payments.PaymentMethod.Card,
            Garvifen.BusinessObjects.Payments.PaymentMethod.City24QrCode,
            Garvifen.BusinessObjects.Payments.PaymentMethod.ZalletiaIdQrCode,
            Garvifen.BusinessObjects.Payments.PaymentMethod.MonobankQrCode,
            Garvifen.BusinessObjects.Payments.PaymentMethod.Welvito,
        };

        /// <summary>
        /// Lower Priority is shown first, e.g. Cash (1) before Welvito (7).
        /// </summary>
        private List<PaymentMethodItem> _defaultButtons = new List<PaymentMethodItem>
        {
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.Cash,
                Priority = 1,
                IsEnabled = true,
            },
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.NbuQrCode,
                Priority = 2,
                IsEnabled = true,
            },
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.Card,
                Priority = 3,
                IsEnabled = true,
            },
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.City24QrCode,
                Priority = 4,
                IsEnabled = true,
            },
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.ZalletiaIdQrCode,
                Priority = 5,
                IsEnabled = true,
            },
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.MonobankQrCode,
                Priority = 6,
                IsEnabled = true,
            },
            new()
            {
                Method = Garvifen.BusinessObjects.Payments.PaymentMethod.Welvito,
                Priority = 7,
                IsEnabled = true,
            },
        };
        #endregion

        public ChoosePaymentMethod()
        {
            // PaymentMethods is filled before InitializeComponent builds the XAML that binds to
            // it.
            LoadMethods();
            // The validation window is shown before the page's own components are created.
            UIDispatcher.ShowValidationWindow();
            InitializeComponent();
            // The handler removes itself on unload and detaches the POS completion handler.
            Unloaded += ChoosePaymentMethodUnloaded;
        }

        private void LoadMethods()
        {
            // A method is shown only if it is known, enabled in the item list and, for QR and WELVITO
            // methods, also enabled by its own kiosk flag.
            PaymentMethods = new ObservableCollection<PaymentMethodItem>(
                PaymentMethodItems.Where(x =>
                        AvailablePaymentMethods.Contains(x.Method)
                        && x.IsEnabled
                        && (x.Method == Garvifen.BusinessObjects.Payments.PaymentMethod.ZalletiaIdQrCode ? IsZalletiaNetworkQrMethodEnabled : true)
                        && (x.Method == Garvifen.BusinessObjects.Payments.PaymentMethod.MonobankQrCode ? IsMonobankQrMethodEnabled : true)
                        && (x.Method == Garvifen.BusinessObjects.Payments.PaymentMethod.City24QrCode ? IsCity24QrMethodEnabled : true)
                        && (x.Method == Garvifen.BusinessObjects.Payments.PaymentMethod.Welvito ? IsWelvitoMethodEnabled : true)
                        && (x.Method != Garvifen.BusinessObjects.Payments.PaymentMethod.NbuQrCode || IsNbuQrPaymentMethodButtonEnabled))
                    .OrderBy(m => m.Priority));

            // Needed because the private setter of PaymentMethods raises no notification of its
            // own.
            NotifyPropertyChanged(nameof(PaymentMethods));
        }

        protected override void OnInitialized(EventArgs e)
        {
            // A routed handler on the page catches Checked events bubbling up from any toggle
            // button inside it; PaymentMethodSelected ignores those whose source is not a
            // PaymentMethodButton.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(PaymentMethodSelected));
            base.OnInitialized(e);
        }

        private void PaymentMethodSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!(routedEventArgs.OriginalSource is PaymentMethodButton button))
                return;

            // The id is stored both on the page and in ClientServiceContext, which is what
            // ProcessPaymentMethodSelection reads.
            PaymentMethod = button.PaymentMethod.GetId();
            ClientServiceContext.PayMethod = button.PaymentMethod.GetId();

            ProcessPaymentMethodSelection();
        }

        public int PaymentMethod
        {
            get => _paymentMethod;
            set
            {
                _paymentMethod = value;
                // CanGoNext reads only CashButton.IsEnabled; it is re-announced here so bindings
                // re-evaluate whenever a method is set.
                NotifyPropertyChanged(nameof(CanGoNext));
                NotifyPropertyChanged(nameof(PaymentMethod));
            }
        }

        private bool _posOnline;
        public bool PosOnline
        {
            get => _posOnline;
            set
            {
                _posOnline = value;
                NotifyPropertyChanged(nameof(PosOnline));
            }
        }

        public bool CanGoNext
        {
            // False whenever no cash button was found, including before Page_Loaded has collected
            // the buttons.
            get { return CashButton?.IsEnabled ?? false; }
        }

        private void ProcessPaymentMethodSelection()
        {
            // An Unknown method id in the context is replaced by Cash, so the steps below always
            // see a concrete method.
            if (ClientServiceContext.PayMethod == Garvifen.BusinessObjects.Payments.PaymentMethod.Unknown.GetId())
            {
                ClientServiceContext.PayMethod = Garvifen.BusinessObjects.Payments.PaymentMethod.Cash.GetId();
            }

            Logger.Info($"Обрано метод оплати: {ClientServiceContext.PayMethod.GetPayMethodById()}.");

            // The first matching step wins: a pending PageNextAction, then a card reader value,
            // then sticker services, and otherwise loading the current service.
            var pageNextAction = ClientServiceManager.GlobalVariables.ValueFor<Action>("PageNextAction");

            if (pageNextAction != null)
            {
                pageNextAction?.Invoke();
                // The action is removed after it runs so the next selection does not repeat it.
                ClientServiceManager.GlobalVariables.RemoveVariable("PageNextAction");
                return;
            }

            // A non-empty card_reader_value sends the flow to requisites validation instead of
            // loading a service.
            if (!string.IsNullOrEmpty(UserVariables["card_reader_value"] as string))
            {
                RequisitesValidator.BeginValidate(null);
                return;
            }

            // If any service in the basket is paid from stickers, control goes back to the
            // multiple-services page.
            if (ModuleContext.ClientServiceManager.ClientServices.Any(s => s.PaymentSource == PaymentSource.Stickers))
            {
                UIDispatcher.LoadMultipleServicesPage(true);
                return;
            }

            // _isBackProcess is true only after an automatic selection on this page, and false
            // after a manual pick.
            ModuleContext.ClientServiceContext.LoadService(
                ClientServiceContext.CurrentServiceID,
                false,
                true,
                _isBackProcess
            );
        }

        private void GoNext(object sender, RoutedEventArgs e)
        {
            // Uses whatever PayMethod the context already holds; an unset Unknown id becomes Cash.
            ProcessPaymentMethodSelection();
        }

        /// <summary>
        /// Set only by the automatic selection paths and passed to LoadService as its last
        /// argument.
        /// </summary>
        private bool _isBackProcess;
        #region AutoSelectMethod
        private void SelectPaymentMethodIfOnlyOneIsAvailable()
        {
            // Optional id of a manual card-entry method; when present it is parsed with int.Parse,
            // which throws on non-numeric text.
            string paymentMethod = 
                _dbKioskData.GetKioskProperty(KioskPropertyKeys.ManualCardEntry);
            // Starts as the current page selection and is replaced by the manual-entry id when
            // that property is set.
            int posPaymentMethod = PaymentMethod;

            // Lazy query: every Count() and FirstOrDefault() below runs it again over
            // ClientServiceContext.AvailablePaymentMethods.
            IEnumerable<int> paymentMethods = ClientServiceContext.AvailablePaymentMethods
                .Where(x => PaymentMethodExtensions.PayMethodType(x) != PaymentMethodTypes.Pos.GetId());

            if (!string.IsNullOrEmpty(paymentMethod))
            {
                posPaymentMethod = int.Parse(paymentMethod);
                var paymentMethodsDb = ClientServiceContext.AvailablePaymentMethods
                .Where(x => x == posPaymentMethod);

                // Where never returns null, so this always appends; it adds nothing when the
                // manual-entry id is not available.
                if (paymentMethodsDb != null)
                    paymentMethods = paymentMethods.Concat(paymentMethodsDb);
            }

            // Example: if the available methods are Cash and a POS-type card method and no
            // manual-entry id is set, the filtered list holds only Cash, so Cash is chosen with no
            // user input.
            if (paymentMethods.Count() == 1
                && PaymentMethodExtensions.PayMethodType(paymentMethods.FirstOrDefault()) != PaymentMethodTypes.Pos.GetId())
            {
                // A lone manual-entry method is not auto-selected while WELVITO is disabled; the
                // dialog is closed and nothing is chosen.
                if (PaymentMethodExtensions.PayMethodType(paymentMethods.FirstOrDefault()) == PaymentMethodTypes.ManualEntry.GetId() && !IsWelvitoMethodEnabled)
                {
                    // The dialog window is closed and nothing is chosen.
                    UIDispatcher.CloseDialogWindow();
                    return;
                }

                PaymentMethod = paymentMethods.FirstOrDefault();
                ClientServiceContext.PayMethod = paymentMethods.FirstOrDefault();
                _isBackProcess = true;
                ProcessPaymentMethodSelection();
                return;
            }
            
            // This case is reached only when no non-POS method is available and the appended
            // manual-entry id is of POS type.
            if (paymentMethods.Count() == 1 && PaymentMethodExtensions.PayMethodType(paymentMethods.FirstOrDefault()) == PaymentMethodTypes.Pos.GetId()
                && PosButton != null)
            {
                Logger.Info("Доступно лише 1 метод POS, перевіряємо його доступність...");
                // The selection is finished asynchronously in PosButtonInitializeComplete once the
                // button reports its initialization result.
                PosButton.InitializeComplete += PosButtonInitializeComplete;
                PosButton.StartInitializeCompleteTimer(30);
                return;
            }

            // Two methods, one of them the manual-entry id, with no POS terminal in the device
            // settings: the other method is picked automatically.
            if (paymentMethods.Count() == 2
                && paymentMethods.Contains(posPaymentMethod)
                && _settingsManager.Settings.DeviceSettings.UsePosTerminal == false)
            {
                var newPosPaymentMethod = paymentMethods.SingleOrDefault(x => x != posPaymentMethod);

                PaymentMethod = newPosPaymentMethod;
                ClientServiceContext.PayMethod = newPosPaymentMethod;
                _isBackProcess = true;
                ProcessPaymentMethodSelection();
                return;
            }

            // Fallback when no automatic rule applies: the dialog window is closed and the user
            // picks a button.
            UIDispatcher.CloseDialogWindow();
        }

        private void PosButtonInitializeComplete(object sender, EventArgs e)
        {
            // Unsubscribed first, so the handler acts once per wait even if the event fires again.
            PosButton.InitializeComplete -= PosButtonInitializeComplete;

            if (PosButton.IsAvailable)
            {
                Logger.Info("POS-термінал доступний застосовуємо автовибір...");
                // Takes the id from the POS button itself, not from the list built in
                // SelectPaymentMethodIfOnlyOneIsAvailable.
                PaymentMethod = PosButton.PaymentMethodId;
                ClientServiceContext.PayMethod = PaymentMethod;
                _isBackProcess = true;
                ProcessPaymentMethodSelection();
                return;
            }

            Logger.Warn("POS-термінал не доступний неможливо обрати метод оплати!");
            // Nothing is selected; the user gets a translated message, with Ukrainian text as its
            // fallback.
            UIDispatcher.ShowInfoMessageBox(
                ModuleContext.LanguageContext.Translate(
                    2834.ToString(),
                    "POS-термінал недоступний."
                )
            );
        }
        #endregion
        #region Page Events

        /// <summary>
        /// The five flags are static and cached for the process lifetime, while the button fields
        /// below belong to each page instance.
        /// </summary>
        private static bool? _isWelvitoMethodEnabled;
        private static bool? _isCity24QrMethodEnabled;
        private static bool? _isZalletiaNetworkQrMethodEnabled;
        private static bool? _isMonobankQrMethodEnabled;
        private static bool? _isNbuQrPaymentMethodButtonEnabled;
        private IList<PaymentMethodButton> _paymentMethodButtons;
        private PosPaymentMethodButton _posButton;
        private CashPaymentMethodButton _cashButton;
        private static List<PaymentMethodItem> _paymentMethodItems;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to Loaded priority so ButtonHost has generated its buttons before they are
            // searched for.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _paymentMethodButtons = ButtonHost.FindVisualChildren<PaymentMethodButton>().ToList();

                    // CashButton can only be found after the list above is filled, so CanGoNext is
                    // raised again here.
                    NotifyPropertyChanged(nameof(CanGoNext));

                    // Runs only after the buttons are known, because the POS path needs PosButton.
                    SelectPaymentMethodIfOnlyOneIsAvailable();
                }),
                System.Windows.Threading.DispatcherPriority.Loaded
            );
        }

        private void ChoosePaymentMethodUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= ChoosePaymentMethodUnloaded;
            // Detaching here stops a POS result that arrives after the page is gone from selecting
            // a method.
            if (PosButton != null)
                PosButton.InitializeComplete -= PosButtonInitializeComplete;
            // The Zalletia image cache is refreshed only when that method was the one chosen.
            if (ClientServiceContext.PayMethod == (int)Garvifen.BusinessObjects.Payments.PaymentMethod.ZalletiaIdQrCode)
            {
                ModuleContext.ZalletiaImageRepository.UpdateCache();
            }
        }

        #endregion
    }
}
