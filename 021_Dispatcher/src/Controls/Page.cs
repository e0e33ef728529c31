/*
 * A WPF control that serves as the shared base for pages. It registers the dependency properties
 * pages use for header, footer, timer, navigation and barcode settings. On Loaded it wires barcode
 * parsing, the page's PageVM, the timer and an NFC card reader; PageUnloaded undoes all of this.
 * RunAfterLoadPageTasks attaches the barcode reader on a background thread, and BarcodeRead lets
 * one barcode through at a time for every page by using a static AutoResetEvent. ValidationChanged
 * and HandleDialogResult turn outside results into calls to overridable hooks, and
 * ValidationFailed works through verification and the LoadEnterPage chain of input pages.
 */
using System;
using System.Windows;
using System.Threading;
using Dispatcher.Controls.Base;
using Interfaces.BarcodeReader.Events;
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Validation;
using Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Interfaces.Device;
using Dispatcher.Context;
using Dispatcher.Validation;
using Dispatcher.Extensions;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Interfaces.UI.Interfaces;
using Interfaces.Device.Readers;
using Utilities.ExtensionHelpers;
using Interfaces.Device.Readers.Nfc;
using Interfaces.Event.Dialog;
using Garvifen.BusinessObjects.Client;
using Interfaces.UI;
using ValidationResult = Garvifen.BusinessObjects.Validation.ValidationResult;

namespace Dispatcher.Controls
{
    public class Page : PageBase, IPage, ITimeoutNotifiable
    {
        /// <summary>
        /// Shared by all pages; it covers the barcode reader subscribe in EnableBarcode and the
        /// unsubscribe in PageUnloaded, which both run on background threads, and every read and
        /// write of _barcodeReaderUsed.
        /// </summary>
        private static readonly object _barcodeOperationLocker;


        /// <summary>
        /// All of these are registered in the static constructor with the same
        /// PropertyChangedCallback; the CLR properties below only wrap GetValue and SetValue,
        /// except ShowHeaderLite, whose getter combines two of them.
        /// </summary>
        public static readonly DependencyProperty NavigationButtonsProperty;
        public static readonly DependencyProperty TimeoutProperty;
        public static readonly DependencyProperty ShowTimerProperty;

        public static readonly DependencyProperty NavigationButtonsAlignmentProperty;
        public static readonly DependencyProperty NextButtonEnabledProperty;

        public static readonly DependencyProperty DisplayRequisitesProperty;
        public static readonly DependencyProperty ShowBankInfoProperty;
        public static readonly DependencyProperty ShowHeaderProperty;
        public static readonly DependencyProperty ShowHeaderLiteProperty;
        public static readonly DependencyProperty ShowHeaderForSkinProperty;
        public static readonly DependencyProperty ShowFooterProperty;
        public static readonly DependencyProperty FullScreenProperty;
        public static readonly DependencyProperty AnimationIsEnabledProperty;
        public static readonly DependencyProperty ShowPreInfoMessageBoxProperty;
        public static readonly DependencyProperty ShowNfcPopupProperty;
        public static readonly DependencyProperty FooterBackgroundZIndexProperty;
        public static readonly DependencyProperty ShowFooterBackgroundProperty;
        public static readonly DependencyProperty ShowFooterClockProperty;
        public static readonly DependencyProperty UseBarcodeRederProperty;
        public static readonly DependencyProperty EnableOverrideUiTextProperty;

        /// <summary>
        /// Registered as the default value of TimeoutProperty; a page that never sets Timeout reads
        /// this value.
        /// </summary>
        private const Int32 TIMER_TIMEOUT = 46;

        /// <summary>
        /// Plain field rather than a dependency property; when true, PageLoaded does not start the
        /// UIDispatcher timer.
        /// </summary>
        private bool _isForPopup;
        private ValidationResult _currentValidationResult;
        /// <summary>
        /// Assigned only in PageLoaded, and only when IsNfcReaderAvailable is true; PageUnloaded
        /// detaches the card handlers and closes it whenever it is non-null.
        /// </summary>
        private IDeviceSearchManager<INfcReader> _cardReader;

        /// <summary>
        /// Written by the background task in EnableBarcode and read by the one in PageUnloaded,
        /// both under _barcodeOperationLocker, so the unsubscribe runs only when handlers were
        /// attached.
        /// </summary>
        private bool _barcodeReaderUsed;
        /// <summary>
        /// Static, so the resolved dictionary is cached once and shared by every Page instance.
        /// </summary>
        private static IServiceDictionary _serviceDictionary;
        /// <summary>
        /// Static gate shared by all pages. It starts signalled, so the first barcode passes;
        /// BarcodeRead takes it with WaitOne(0) and sets it again in its finally block.
        /// </summary>
        protected static readonly AutoResetEvent OnBarcodeReaded;
        /// <summary>
        /// Null until SkipPageWhenReadingBarcode is first read; after that the stored value is
        /// returned for this instance.
        /// </summary>
        private bool? _skipPageWhenReadingBarcode;

        protected IServiceDictionary ServiceDictionary => _serviceDictionary ?? (_serviceDictionary = DependencyManager.Resolve<IServiceDictionary>());

        /// <summary>
        /// The first read fetches the BarcodeReader/SkipPageWhenReadingBarcode service parameter,
        /// passing false as the default, and stores it in the nullable field; later reads on the
        /// same page return the stored value.
        /// </summary>
        public bool SkipPageWhenReadingBarcode => _skipPageWhenReadingBarcode ?? (_skipPageWhenReadingBarcode = ((IServiceParametersProvider)ModuleContext.ServiceDictionary).GetValue<bool>(ClientService.ServiceId, "BarcodeReader", "SkipPageWhenReadingBarcode", false)).Value;

        /// <summary>
        /// Set to true by BarcodeParsed; only this class and subclasses can set it back.
        /// </summary>
        public bool IsBarcodeReaded { get; protected set; }

        /// <summary>
        /// Runs once before any Page exists, so the lock object and the barcode gate are in place
        /// before any instance handler can use them.
        /// </summary>
        static Page()
        {
            _barcodeOperationLocker = new object();

            // Signalled from the start, so the first BarcodeRead call takes the gate at once.
            OnBarcodeReaded = new AutoResetEvent(initialState: true);
            NavigationButtonsProperty = DependencyProperty.Register("NavigationButtons", typeof(ObservableCollection<Button>), typeof(Page), new PropertyMetadata(null, PropertyChangedCallback));
            TimeoutProperty = DependencyProperty.Register("Timeout", typeof(int), typeof(Page), new PropertyMetadata(TIMER_TIMEOUT, PropertyChangedCallback));
            ShowTimerProperty = DependencyProperty.Register("ShowTimer", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            NavigationButtonsAlignmentProperty = DependencyProperty.Register("NavigationButtonsAlignment", typeof(HorizontalAlignment), typeof(Page), new PropertyMetadata(HorizontalAlignment.Left, PropertyChangedCallback));
            NextButtonEnabledProperty = DependencyProperty.Register("NextButtonEnabled", typeof(bool), typeof(Page), new PropertyMetadata(false, PropertyChangedCallback));
            DisplayRequisitesProperty = DependencyProperty.Register("DisplayRequisites", typeof(ObservableCollection<ServiceDisplayRequisite>), typeof(Page), new PropertyMetadata(null, PropertyChangedCallback));
            ShowBankInfoProperty = DependencyProperty.Register("ShowBankInfo", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            ShowHeaderProperty = DependencyProperty.Register("ShowHeader", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            ShowHeaderLiteProperty = DependencyProperty.Register("ShowHeaderLite", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            ShowHeaderForSkinProperty = DependencyProperty.Register("ShowHeaderForSkin", typeof(bool), typeof(Page), new PropertyMetadata(false, PropertyChangedCallback));
            ShowFooterProperty = DependencyProperty.Register("ShowFooter", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            FullScreenProperty = DependencyProperty.Register("FullScreen", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            AnimationIsEnabledProperty = DependencyProperty.Register("AnimationIsEnabled", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            ShowPreInfoMessageBoxProperty = DependencyProperty.Register("ShowPreInfoMessageBox", typeof(bool), typeof(Page), new PropertyMetadata(false, PropertyChangedCallback));
            ShowNfcPopupProperty = DependencyProperty.Register("ShowNfcPopup", typeof(bool), typeof(Page), new PropertyMetadata(false, PropertyChangedCallback));
            // A default of -1; the other defaults are true or false as passed, and Timeout uses
            // TIMER_TIMEOUT.
            FooterBackgroundZIndexProperty = DependencyProperty.Register("FooterBackgroundZIndex", typeof(int), typeof(Page), new PropertyMetadata(-1, PropertyChangedCallback));
            ShowFooterBackgroundProperty = DependencyProperty.Register("ShowFooterBackground", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            ShowFooterClockProperty = DependencyProperty.Register("ShowFooterClock", typeof(bool), typeof(Page), new PropertyMetadata(true, PropertyChangedCallback));
            UseBarcodeRederProperty = DependencyProperty.Register("UseBarcodeReder", typeof(bool), typeof(Page), new PropertyMetadata(false, PropertyChangedCallback));
            EnableOverrideUiTextProperty = DependencyProperty.Register("EnableOverrideUiText", typeof(bool), typeof(Page), new PropertyMetadata(false, PropertyChangedCallback));

            // Makes WPF look up the default style keyed by typeof(Page) instead of the base
            // class's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Page), new FrameworkPropertyMetadata(typeof(Page)));
        }

        /// <summary>
        /// Each instance subscribes its own load handlers and gets its own collections. The
        /// registered defaults are null, so without these assignments both getters would return
        /// null.
        /// </summary>
        public Page()
        {
            Loaded += PageLoaded;
            Unloaded += PageUnloaded;

            NavigationButtons = new ObservableCollection<Button>();
            DisplayRequisites = new ObservableCollection<ServiceDisplayRequisite>();
        }

        /// <summary>
        /// Empty hooks for subclasses. The first two are attached to the NFC device's CardInserted
        /// and CardRemoved events in PageLoaded; the last two are called from OnPropertyUpdated
        /// when NextButtonEnabled changes.
        /// </summary>
        protected virtual void CardReaderOnCardInserted(object sender, CommandResult<CardData> e) { }
        protected virtual void DeviceOnCardRemoved(object sender, EventArgs e) { }
        protected virtual void InputСompleted() { }
        protected virtual void InputСompletedChanged() { }

        #region Methods

        /// <summary>
        /// Raises a change notification only when the value actually changes; setting the same
        /// value again returns early.
        /// </summary>
        public bool IsForPopup
        {
            get
            {
                return _isForPopup;
            }
            set
            {
                if (_isForPopup == value)
                {
                    return;
                }
                _isForPopup = value;
                NotifyPropertyChanged("IsForPopup");
            }
        }

        /// <summary>
        /// Each handled result goes first to the page's virtual hook and then to the PageVM when
        /// the DataContext is one. With any other DataContext only the page hook runs, and
        /// DialogResult values other than OK, Accept and Reject are ignored.
        /// </summary>
        void IPage.HandleDialogResult(DialogEventArgs args)
        {
            object sender = args.OriginalSource;

            switch (args.Result)
            {
                case DialogResult.OK:
                    DialogOK(sender);
                    (DataContext as PageVM)?.DialogOK(sender);
                    break;
                case DialogResult.Accept:
                    DialogAccept(sender);
                    (DataContext as PageVM)?.DialogAccept(sender);
                    break;
                case DialogResult.Reject:
                    DialogReject(sender);
                    (DataContext as PageVM)?.DialogReject(sender);
                    break;
            }
        }

        public HorizontalAlignment NavigationButtonsAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(NavigationButtonsAlignmentProperty);
            }
            set
            {
                SetValue(NavigationButtonsAlignmentProperty, value);
            }
        }

        public bool NextButtonEnabled
        {
            get
            {
                return (bool)GetValue(NextButtonEnabledProperty);
            }
            set
            {
                SetValue(NextButtonEnabledProperty, value);
            }
        }

        public int Timeout
        {
            get
            {
                return (int)GetValue(TimeoutProperty);
            }
            set
            {
                SetValue(TimeoutProperty, value);
            }
        }

        /// <summary>
        /// On unload, ClearButtonCommands sets Command to null on every button in this collection.
        /// </summary>
        public ObservableCollection<Button> NavigationButtons
        {
            get
            {
                return (ObservableCollection<Button>)GetValue(NavigationButtonsProperty);
            }
            set
            {
                SetValue(NavigationButtonsProperty, value);
            }
        }

        /// <summary>
        /// Not a dependency property: the value lives in Variables under "validate_message", so
        /// setting it raises no property-changed notification from this class.
        /// </summary>
        public string ValidationMessage
        {
            get
            {
                return Variables.ValueFor<string>("validate_message");
            }
            set
            {
                Variables["validate_message"] = value;
            }
        }

        public bool ShowTimer
        {
            get
            {
                return (bool)GetValue(ShowTimerProperty);
            }
            set
            {
                SetValue(ShowTimerProperty, value);
            }
        }

        /// <summary>
        /// On unload, each item still in this collection is passed to
        /// ClientService.SetDisplayRequisite.
        /// </summary>
        public ObservableCollection<ServiceDisplayRequisite> DisplayRequisites
        {
            get
            {
                return (ObservableCollection<ServiceDisplayRequisite>)GetValue(DisplayRequisitesProperty);
            }
            set
            {
                SetValue(DisplayRequisitesProperty, value);
            }
        }

        public bool ShowBankInfo
        {
            get
            {
                return (bool)GetValue(ShowBankInfoProperty);
            }
            set
            {
                SetValue(ShowBankInfoProperty, value);
            }
        }

        public bool ShowHeader
        {
            get
            {
                return (bool)GetValue(ShowHeaderProperty);
            }
            set
            {
                SetValue(ShowHeaderProperty, value);
            }
        }

        public bool ShowHeaderLite
        {
            get
            {
                // Reduces to stored value OR ShowHeaderForSkin. For example, stored true gives
                // true; stored false with ShowHeaderForSkin true gives true; both false gives
                // false.
                return !(bool)GetValue(ShowHeaderLiteProperty) && ShowHeaderForSkin || (bool)GetValue(ShowHeaderLiteProperty);
            }
            set
            {
                SetValue(ShowHeaderLiteProperty, value);
            }
        }
        public bool ShowHeaderForSkin
        {
            get
            {
                return (bool)GetValue(ShowHeaderForSkinProperty);
            }
            set
            {
                SetValue(ShowHeaderForSkinProperty, value);
            }
        }

        public bool ShowFooter
        {
            get
            {
                return (bool)GetValue(ShowFooterProperty);
            }
            set
            {
                SetValue(ShowFooterProperty, value);
            }
        }

        public bool FullScreen
        {
            get
            {
                return (bool)GetValue(FullScreenProperty);
            }
            set
            {
                SetValue(FullScreenProperty, value);
            }
        }

        public bool AnimationIsEnabled
        {
            get
            {
                return (bool)GetValue(AnimationIsEnabledProperty);
            }
            set
            {
                SetValue(AnimationIsEnabledProperty, value);
            }
        }

        public bool ShowPreInfoMessageBox
        {
            get
            {
                return (bool)GetValue(ShowPreInfoMessageBoxProperty);
            }
            set
            {
                SetValue(ShowPreInfoMessageBoxProperty, value);
            }
        }

        public bool ShowNfcPopup
        {
            get
            {
                return (bool)GetValue(ShowNfcPopupProperty);
            }
            set
            {
                SetValue(ShowNfcPopupProperty, value);
            }
        }

        public int FooterBackgroundZIndex
        {
            get
            {
                return (int)GetValue(FooterBackgroundZIndexProperty);
            }
            set
            {
                SetValue(FooterBackgroundZIndexProperty, value);
            }
        }

        public bool ShowFooterBackground
        {
            get
            {
                return (bool)GetValue(ShowFooterBackgroundProperty);
            }
            set
            {
                SetValue(ShowFooterBackgroundProperty, value);
            }
        }

        public bool ShowFooterClock
        {
            get
            {
                return (bool)GetValue(ShowFooterClockProperty);
            }
            set
            {
                SetValue(ShowFooterClockProperty, value);
            }
        }

        /// <summary>
        /// EnableBarcode reads this on the calling thread and hands the background task only the
        /// copied bool.
        /// </summary>
        public bool UseBarcodeReder
        {
            get
            {
                return (bool)GetValue(UseBarcodeRederProperty);
            }
            set
            {
                SetValue(UseBarcodeRederProperty, value);
            }
        }

        /// <summary>
        /// When true, PageLoaded calls ClientServiceContext.UpdateOverrideUiText after the timer
        /// step.
        /// </summary>
        public bool EnableOverrideUiText
        {
            get { return (bool)GetValue(EnableOverrideUiTextProperty); }
            set
            {
                SetValue(EnableOverrideUiTextProperty, value);
            }
        }

        #region Keyboard pages
        /// <summary>
        /// Pages that serve as on-screen keyboards (AnimationKeyboards) are built by UIDispatcher
        /// with these settings. OrientationBind is the window-wide side (UIDispatcher.Orientation);
        /// while it is None, the keyboard's own Orientation decides.
        /// </summary>
        public global::Interfaces.UI.Animation.Orientation OrientationBind { get; set; }

        public global::Interfaces.UI.Animation.Orientation Orientation { get; set; }

        public bool IsSwitchable { get; set; }

        public string CustomButtonsGroup { get; set; }

        /// <summary>
        /// Visual state the keyboard goes to when shown; none when empty.
        /// </summary>
        public string VisualStateKeyboard { get; set; }

        /// <summary>
        /// Docks the keyboard at its side and shows it in its visual state.
        /// </summary>
        protected void ShowAsKeyboard()
        {
            // OrientationBind wins unless it is None. For example, OrientationBind Top with
            // Orientation Bottom docks at the top; OrientationBind None with Orientation Bottom
            // docks at the bottom; any result other than Bottom, None included, docks at the top.
            var orientation = OrientationBind != global::Interfaces.UI.Animation.Orientation.None ? OrientationBind : Orientation;
            VerticalAlignment = orientation == global::Interfaces.UI.Animation.Orientation.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            // useTransitions is true, so any transitions defined for the state play on the way in.
            if (!string.IsNullOrEmpty(VisualStateKeyboard))
                VisualStateManager.GoToElementState(this, VisualStateKeyboard, true);
            Visibility = Visibility.Visible;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Order matters: the BarcodeParsed subscription, the skin's animation setting and the view
        /// model's Load come before anything that depends on the page being kept. Exceptions inside
        /// the try are logged, and the method then goes on to OnPageLoaded and the NFC steps.
        /// </summary>
        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BarcodeParserHelper.BarcodeParsed += BarcodeParsed;
                AnimationIsEnabled = UIDispatcher.SkinManager.ActiveSkin.AnimationsEnabled;

                (DataContext as PageVM)?.Load();

                // This return leaves PageLoaded itself, not only the try block, so a skipped page
                // also gets no initializer, timer, OnPageLoaded call, NFC popup or card reader.
                if (
                    (DataContext as PageVM)?.NeedSkipThisPage ?? false)
                    return;

                InitializeOnLoad?.Initialize();

                // Popup pages leave the timer alone; every other page starts it on load.
                if (!IsForPopup)
                {
                    UIDispatcher.StartTimer();
                }

                if (EnableOverrideUiText)
                {
                    ClientServiceContext.UpdateOverrideUiText();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Ошибка при загрузке страницы", exception);
            }

            OnPageLoaded();

            // Computed before ShowPreinfo runs below, because ShowPreinfo sets IsPreinfoShown to
            // true; read afterwards it would already be false. With no ClientServiceManager the
            // comparison is null == false, which gives false.
            var needShowPreInfoMessageBox = ModuleContext.ClientServiceManager?.CurrentItem.IsPreinfoShown == false;

            // ShowPreinfo is called only when ShowPreInfoMessageBox is true. For example, preinfo
            // not yet shown with a description present makes this true and keeps the NFC popup
            // back; with an empty description it is false, so the popup can still appear.
            var isShowPreInfoMessageBox = ShowPreInfoMessageBox && ShowPreinfo();
            if (
                ShowNfcPopup 
                && !isShowPreInfoMessageBox 
                && needShowPreInfoMessageBox 
                && IsNfcReaderAvailable)
            {
                // A DataContext that is not a PageVM counts as not suppressing; the EnableNfcPopup
                // parameter is read with true as its default.
                if (
                     (DataContext as PageVM)?.SuppressNfcPopup != true 
                     && ServiceParametersProvider.GetValue<bool>("EnableNfcPopup", true))   
                {
                    UIDispatcher.ShowFillInYourCardNumberQuicklyPopup();
                }
            }


            // The card reader steps below run only when the NFC setting is on and the reader was
            // found.
            if (!IsNfcReaderAvailable)
                return;

            
            _cardReader = DependencyManager.Resolve<IDeviceSearchManager<INfcReader>>();
            
            if (_cardReader == null)
                return;

            // If Open fails, _cardReader stays assigned with no handlers; PageUnloaded still
            // removes the handlers, which C# allows for handlers that were never added, and calls
            // Close.
            if (!_cardReader.Open(false))
                return;

            _cardReader.Device.CardInserted += CardReaderOnCardInserted;
            _cardReader.Device.CardRemoved += DeviceOnCardRemoved;
        }

        protected virtual void BarcodeReaderStatusChanged(object sender, BarcodeReaderStatusChanged e)
        {
            Logger.Info($"Змінено статус barcode reader: {e.DeviceStatus}, попередній статус: {e.OldValue}.");
        }

        /// <summary>
        /// The timer is restarted before the gate check, so barcodes that end up ignored restart it
        /// too. Exceptions from parsing or from the subclass hook are logged rather than passed to
        /// the reader's event source.
        /// </summary>
        protected virtual void BarcodeRead(object sender, BarcodeReadEventArgs e)
        {
            var gateTaken = false;
            try
            {
                UIDispatcher.StartTimer();

                Logger.Info($"Зчитано Barcode: {e.Data}, тип: {e.BarcodeType}.");
                var validationInProgress = RequisitesValidator.ValidationInProgress;

                // WaitOne(0) never blocks. It returns false when the static AutoResetEvent is
                // unsignalled, and a true result resets the event in the same call. The finally
                // block below sets it again only when this call took it, so an ignored barcode
                // leaves the gate as it was.
                if (validationInProgress || !(gateTaken = OnBarcodeReaded.WaitOne(0)))
                {
                    Logger.Info($"Потік {(validationInProgress ? "валідації" : "обробки barcode")} ще не завершив роботу.Barcode буде проігноровано.");
                    return;
                }

                // Parsing and the subclass hook run while the gate is held, so any barcode that
                // arrives before they return is logged and dropped.
                BarcodeParserHelper.ParseCode(e.Data, ClientService);
                BarcodeReaded(e);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
            finally
            {
                if (gateTaken)
                    OnBarcodeReaded.Set();
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it runs only for barcodes that passed the gate, after
        /// ParseCode.
        /// </summary>
        protected virtual void BarcodeReaded(BarcodeReadEventArgs e) { }

        /// <summary>
        /// Subscribed to the static BarcodeParserHelper event in PageLoaded and removed in
        /// PageUnloaded. It marks the page as having read a barcode and makes WPF query the
        /// commands' CanExecute again, so buttons can enable.
        /// </summary>
        private void BarcodeParsed(object sender, BarcodeParsedEventArgs e)
        {
            IsBarcodeReaded = true;

            UpdateButtonsState();
        }

        /// <summary>
        /// The page removes its own Loaded and Unloaded handlers first, so these steps run once per
        /// instance, and the same instance loaded again does not run PageLoaded. The order after
        /// that is: clear commands, store display requisites, run the uninitializer, unload the
        /// view model, call OnPageUnloaded, then release the readers.
        /// </summary>
        private void PageUnloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= PageLoaded;
            Unloaded -= PageUnloaded;

            BarcodeParserHelper.BarcodeParsed -= BarcodeParsed;

            ClearButtonCommands();

            if (!DisplayRequisites.IsEmpty())
            {
                foreach (var item in DisplayRequisites)
                {
                    ClientService.SetDisplayRequisite(item);
                }
            }

            UninitializeOnUnload?.Uninitialize();

            (DataContext as PageVM)?.Unload();

            OnPageUnloaded();

            // Runs on a background thread under the same lock as EnableBarcode's subscription, so
            // the two never interleave and _barcodeReaderUsed is read consistently.
            Run.OnBackgroundThread(() =>
            {
                lock (_barcodeOperationLocker)
                {
                    if (_barcodeReaderUsed)
                    {
                        BarcodeHelper.BarcodeReader.StatusChanged -= BarcodeReaderStatusChanged;
                        BarcodeHelper.BarcodeReader.BarcodeRead -= BarcodeRead;
                    }
                }
            });

            // Null when NFC was unavailable or the resolve returned null; in that case there is
            // nothing more to release.
            if (_cardReader == null)
                return;

            _cardReader.Device.CardInserted -= CardReaderOnCardInserted;
            _cardReader.Device.CardRemoved -= DeviceOnCardRemoved;
            // Handlers are removed before Close. The field is not cleared, but this method cannot
            // run again through Unloaded because its handler has already been removed.
            _cardReader.Close();

        }

        /// <summary>
        /// Модель времени заполнения полей страницы
        /// </summary>
        protected IInitializableModel InitializeOnLoad { get; set; }

        /// <summary>
        /// Модель очистки данных страницы 
        /// </summary>
        protected IUninitializableModel UninitializeOnUnload { get; set; }

        /// <summary>
        /// When it claims a request type, validation outcomes for that type are reported to it
        /// instead of going through the default page loads.
        /// </summary>
        protected IValidationInvoker ValidationInvoker { get; set; }
        #endregion

        #region protected methods

        protected virtual void OnPageLoaded() { }

        protected virtual void OnPageUnloaded() { }

        /// <summary>
        /// Default for pages that do not override it: the event is only logged at debug level.
        /// </summary>
        protected virtual void DialogOK(object sender)
        {
            Logger.DebugFormat("Не назначенное событие OK от {0}", sender);
        }

        protected virtual void DialogAccept(object sender)
        {
            Logger.DebugFormat("Не назначенное событие Accept от {0}", sender);
        }

        protected virtual void DialogReject(object sender)
        {
            Logger.DebugFormat("Не назначенное событие Reject от {0}", sender);
        }

        /// <summary>
        /// Uses the OnUiThread extension to reach the UI thread, where
        /// CommandManager.InvalidateRequerySuggested makes WPF query every command's CanExecute
        /// again.
        /// </summary>
        protected void UpdateButtonsState()
        {
            this.OnUiThread(CommandManager.InvalidateRequerySuggested);
        }

        #endregion

        #region properties

        /// <summary>
        /// Subclasses override this; the base page returns "Common".
        /// </summary>
        public virtual string PageArea
        {
            get { return "Common"; }
        }

        public global::Interfaces.RequisitesValidation.IRequisitesValidator RequisitesValidator => ModuleContext.RequisitesValidator;

        protected global::Interfaces.Modules.IConnectionManager ConnectionManager => ModuleContext.ConnectionManager;

        protected IServiceParametersProvider ServiceParametersProvider => ClientServiceContext.ServiceParametersProvider;

        protected static global::Interfaces.Language.ILanguageContext LanguageContext => ModuleContext.LanguageContext;

        protected static global::Interfaces.Statistic.IStatisticAccounter StatisticAccounter => ModuleContext.StatisticAccounter;

        /// <summary>
        /// Both conditions must hold; a missing NfcReader makes the null-conditional comparison
        /// false.
        /// </summary>
        private static bool IsNfcReaderAvailable => ModuleContext.Settings.DeviceSettings.UseNfcReader && ModuleContext.NfcReader?.ІsFound == true;

        #endregion

        #endregion

        #region ITimeoutNotifiable

        /// <summary>
        /// Loads the default page, then runs the unload cleanup directly. Because PageUnloaded
        /// removes its own Unloaded handler, the cleanup does not run a second time when WPF raises
        /// Unloaded.
        /// </summary>
        public virtual void TimerTimeout()
        {
            UIDispatcher.LoadDefaultPage();
            PageUnloaded(null, null);
        }

        /// <summary>
        /// Shows the current service's description once, before its data is entered; false when
        /// it was shown already or the service has none.
        /// </summary>
        public bool ShowPreinfo()
        {
            var item = ModuleContext.ClientServiceManager?.CurrentItem;
            var text = item?.Service?.Service?.ServiceDescription;
            if (item == null || item.IsPreinfoShown || string.IsNullOrWhiteSpace(text))
                return false;

            // The flag is set before the message box is shown, so a second call for the same item
            // returns false.
            item.IsPreinfoShown = true;
            UIDispatcher.ShowInfoMessageBoxWithTryTranslate(text);
            return true;
        }

        public virtual void PaymentsReceiverStateError()
        {
            // Sends the user to the "UIStart" page; subclasses may override this.
            UIDispatcher.LoadPage("UIStart");
        }

        #endregion

        /// <summary>
        /// Public entry point that PageLoaded does not call itself; the barcode reader is attached
        /// only once a caller runs this.
        /// </summary>
        public void RunAfterLoadPageTasks()
        {
            EnableBarcode();
        }

        /// <summary>
        /// Запускает поток определения доступности barcode reader, в зависимости от параметра.
        /// </summary>
        private void EnableBarcode()
        {
            // The dependency property is read here on the calling thread, since WPF dependency
            // objects can only be read on their own thread; the lambda uses only the captured
            // copy.
            bool useBarcodeReader;

            try
            {
                useBarcodeReader = UseBarcodeReder;
                Run.OnBackgroundThread(() =>
                {
                    lock (_barcodeOperationLocker)
                    {
                        // Handlers are attached only when UseBarcodeReader reports the reader is
                        // in use, and the flag tells PageUnloaded later whether to detach them.
                        _barcodeReaderUsed = BarcodeHelper.UseBarcodeReader(useBarcodeReader, ClientService);
                        if (_barcodeReaderUsed)
                        {
                            BarcodeHelper.BarcodeReader.StatusChanged += BarcodeReaderStatusChanged;
                            BarcodeHelper.BarcodeReader.BarcodeRead += BarcodeRead;
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // The catch covers reading the property and scheduling the task; anything the
                // lambda throws on the background thread is outside this try.
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Вызов этой функции из валидаций.
        /// </summary>
        public virtual void ValidationChanged(ValidationResult result)
        {
            // The result is stored and announced before dispatching, so handlers and bindings see
            // it. A status other than Error, Failed or Complete is only stored, and exceptions
            // from the handlers are logged.
            CurrentValidationResult = result;

            try
            {
                switch (result.Status)
                {
                    case ValidationStatus.Error:
                        ValidationError(result.Parameters);
                        break;

                    case ValidationStatus.Failed:
                        ValidationFailed(result.Parameters);
                        break;

                    case ValidationStatus.Complete:
                        ValidationComplete(result.Parameters);
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        public virtual void ValidationFinished(ValidationResult result) { }

        protected void CloseValidationWindow(ValidationResult result)
        {
            if (result.Parameters.DoNotCloseValidationScreen && UIDispatcher.PopupContent is ValidationScreen)
            {
                UIDispatcher.CloseDialogWindow();
            }
        }

        /// <summary>
        /// Removes the Command from the navigation buttons and from every Button found in the
        /// page's logical tree, so the buttons no longer hold the page's commands after unload.
        /// </summary>
        private void ClearButtonCommands()
        {
            NavigationButtons?.Foreach(x => x.Command = null);
            GetLogicalChildCollection<Button>(this)?.ForEach(x => x.Command = null);
        }

        /// <summary>
        /// Collects every logical descendant of type T, each parent before its descendants. For
        /// example, a panel holding button A, which contains button B, gives [A, B].
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(object parent) where T : DependencyObject
        {
            List<T> logicalCollection = new List<T>();
            GetLogicalChildCollection(parent as DependencyObject, logicalCollection);
            return logicalCollection;
        }

        /// <summary>
        /// Logical children can be plain objects such as string content, so only DependencyObject
        /// children are matched and searched; a child that matches T is still searched for nested
        /// matches.
        /// </summary>
        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            IEnumerable children = LogicalTreeHelper.GetChildren(parent);
            foreach (object child in children)
            {
                if (child is DependencyObject depChild)
                {
                    if (child is T logicalCollectionChild)
                    {
                        logicalCollection.Add(logicalCollectionChild);
                    }
                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        /// <summary>
        /// The setter raises the notification on every assignment, even when the same result is set
        /// again.
        /// </summary>
        public ValidationResult CurrentValidationResult
        {
            get
            {
                return _currentValidationResult;
            }
            set
            {
                _currentValidationResult = value;
                NotifyPropertyChanged("CurrentValidationResult");
            }
        }

        /// <summary>
        /// Default handling for an Error status; subclasses override to react differently.
        /// </summary>
        protected virtual void ValidationError(ValidationParam parameters)
        {
            UIDispatcher.ShowValidationErrorMessage();
        }

        /// <summary>
        /// Checks run in order and the first that acts ends the method. A global
        /// ValidationFailedAction that returns true takes over completely. Otherwise the
        /// verification branch runs when "verification_required" is set and the service can be
        /// verified; if not, the invoker is told, then LoadEnterPage is tried, and only then is a
        /// message shown.
        /// </summary>
        protected virtual void ValidationFailed(ValidationParam parameters)
        {
            if (GlobalVariables.TryGetVariable("ValidationFailedAction", out Func<ValidationParam, bool> addAction)
                 && addAction != null && addAction(parameters))
                return;

            if (Variables.HasVariable("verification_required") && ClientServiceManager.CanBeVerified)
            {
                // This path returns without telling the invoker and leaves "verification_required"
                // in place.
                if (Variables.HasVariable("familnyj_message") || Variables.HasVariable("familnyj_payment_amount"))
                {
                    UIDispatcher.LoadFamilnyjPageIfContains(false);
                    return;
                }

                // Handed to the command as its parameter. When run, it reports the failure to the
                // invoker, records "verification_required_used" as "1" and removes
                // "verification_required", so a later failure skips this branch.
                Action action = () =>
                {
                    if (ValidationInvoker?.IsInvoker(parameters.RequestType) ?? false)
                    {
                        ValidationInvoker.InvokedValidationFinished(parameters.RequestType, true);
                    }

                    Variables["verification_required_used"] = "1";
                    Variables.Remove("verification_required");
                };

                WindowCommands.ShowMessageBoxAndLoadStartVerificationPage.Execute(action);
            }
            else
            {
                // The invoker is told before any input page is tried, whether or not LoadEnterPage
                // then loads one.
                if (ValidationInvoker?.IsInvoker(parameters.RequestType) ?? false)
                {
                    ValidationInvoker.InvokedValidationFinished(parameters.RequestType, true);
                }

                if (LoadEnterPage())
                {
                    return;
                }

                // A message stored for this failure takes the place of the generic
                // validation-failed message.
                if (Variables.HasVariable("message_box_error_validation_message"))
                {
                    UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.ValueFor<string>("message_box_error_validation_message"));
                }
                else
                {
                    UIDispatcher.ShowValidationFailedMessage();
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match loads its page and returns true, so one
        /// call opens at most one page. For example, with both date of birth and passport required,
        /// the first call removes the date flag and opens that page, and the next call opens the
        /// passport page.
        /// </summary>
        protected bool LoadEnterPage()
        {
            if (Variables.HasVariable("date_of_birth_enter_required"))
            {
                UIDispatcher.LoadDateOfBirthEnterPage();
                Variables.Remove("date_of_birth_enter_required");
                return true;
            }
            
            if (Variables.HasVariable("date_of_birth_recipient_enter_required") && !Variables.HasNotNullVariable("date_of_birth_recipient"))
            {
                UIDispatcher.LoadDateOfBirthRecipientEnterPage();
                Variables.Remove("date_of_birth_recipient_enter_required");
                return true;
            }

            // Besides opening the page, this marks the client service with
            // IdentificationOfClientWithAnExceededLimit = "1".
            if (Variables.HasVariable("client_identification_required") && !ModuleContext.ClientServiceContext.IsClientConfirmed)
            {
                UIDispatcher.LoadFinTelVerificationPage();
                Variables.Remove("client_identification_required");
                ClientService["IdentificationOfClientWithAnExceededLimit"] = "1";
                return true;
            }

            // Skipped while the current page is "BNK/IbanEnterPage"; the flag is cleared only when
            // the keyboard is shown.
            if (Variables.HasVariable("payer_inn_enter_required") && !Variables.HasNotNullVariable("payer_inn") 
                && UIDispatcher.CurrentPage != "BNK/IbanEnterPage")
            {
                KeyboardExtension.ShowPayerInnKeyboard("payer_inn");
                Variables.Remove("payer_inn_enter_required");
                return true;
            }

            // This flag and the full-name flag are not removed; each stops matching once the value
            // it asks for is present in Variables.
            if (Variables.HasVariable("passport_enter_required") && !Variables.HasVariable("internal_passport"))
            {
                UIDispatcher.LoadSharePassportPage();
                return true;
            }

            if (Variables.HasVariable("need_enter_full_name") && !Variables.HasVariable("payer_first_name"))
            {
                UIDispatcher.LoadFullNameConfirmPage();
                return true;
            }

            // The last two checks are decided by UIDispatcher, and each returns true when it
            // handled the case.
            if (UIDispatcher.CheckIfYouNeedConfirmRecipientFullName()) return true;

            if (UIDispatcher.TryLoadIbanTranfersPopups(ClientService))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A request type claimed by the invoker is reported as finished with no second argument;
        /// any other goes to the multiple-services validation page. Errors are logged.
        /// </summary>
        protected virtual void ValidationComplete(ValidationParam parameters)
        {
            try
            {
                if (ValidationInvoker?.IsInvoker(parameters.RequestType) ?? false)
                {
                    ValidationInvoker.InvokedValidationFinished(parameters.RequestType);
                }
                else
                {
                    UIDispatcher.LoadMultipleServicesValidationPage();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }
        /// <summary>
        /// Only NextButtonEnabled gets special handling. Any change to true calls InputСompleted,
        /// and a change from true to false calls InputСompletedChanged; the casts run only after
        /// the property test, so other properties pass straight to the base.
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property == NextButtonEnabledProperty && (bool)args.NewValue)
            {
                InputСompleted();
            }

            if (args.Property == NextButtonEnabledProperty && (bool)args.OldValue && !(bool)args.NewValue)
            {
                InputСompletedChanged();
            }

            base.OnPropertyUpdated(args);
        }
    }
}
