/*
 * Code-behind for the service selection page. Clicks from service buttons under the page are
 * caught by one handler added for BaseControl.ClickedEvent, which records the button's panel for
 * statistics and opens the service. On construction the page can ignore input for a configured
 * number of seconds, and an inserted bank card looks up a service by its card number. While
 * loaded, it refreshes the group list on language changes. When Services is the start page, a
 * timeout resets language and group selection instead of leaving the page.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.PageContext;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Statistic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Commands;
using Interfaces;
using Garvifen.BusinessObjects.Payments;
using Utilities.ExtensionHelpers;
using System.Timers;


namespace Dispatcher.Xaml
{
    public partial class Services
    {
        #region Fields

        /// <summary>
        /// Group and button-view state reset by TimerTimeout and SwitchToServices lives in this
        /// shared context.
        /// </summary>
        private readonly ServicesPageContext _context = ServiceContext.ServicesContext;

        /// <summary>
        /// Kept in a field so RemoveHandler receives the same delegate that AddHandler registered.
        /// </summary>
        private readonly RoutedEventHandler _serviceButtonClickedHandler;

        /// <summary>
        /// One-shot timer that restores input after a freeze; null when no freeze started.
        /// </summary>
        private Timer _freezePageTimer;
        #endregion

        #region Конструкторы
        public Services()
        {
            InitializeComponent();
            FreezePage();
            _serviceButtonClickedHandler = Service_Button_Clicked;
            // Catches ClickedEvent from any BaseControl routed through this page; the handler
            // filters for ServiceButton.
            AddHandler(BaseControl.ClickedEvent, _serviceButtonClickedHandler);
            // Read once here; the command's CanExecute below returns this value.
            PersonalAreaEnabled = Context.DBContext.KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.PersonalAreaEnabled) == "1";
            LoadPersonalAreaPageCommand = new RelayCommand((o) => PersonalAreaCommands.LoadStartPage.Execute(null), o => PersonalAreaEnabled);
        }

        ~Services()
        {
            RemoveHandler(BaseControl.ClickedEvent, _serviceButtonClickedHandler);
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<Interfaces.CardData> e)
        {
            UIDispatcher.CardReaderOnCardInserted(e, CardLoadAction, false);
        }
        public RelayCommand LoadPersonalAreaPageCommand { get; set; }

        public bool PersonalAreaEnabled { get; }

        void FreezePage()
        {
            const int defaultTimeout = 0;
            int freezeDuration = Context.ModuleContext.Settings.UISettings.FreezeDuration;
            bool needToFreezeServicesPage = Context.ModuleContext.Settings.UISettings.NeedToFreezeServicesPage;
            // The | operator binds tighter than &&, so this reads freezeDuration > 0 &&
            // (NeedFreezeNextPage | needToFreezeServicesPage), with both flags evaluated.
            if (freezeDuration > defaultTimeout && UIDispatcher.NeedFreezeNextPage | needToFreezeServicesPage)
            {
                IsHitTestVisible = false;
                // Seconds to milliseconds: FreezeDuration 3 gives 3000 ms, and AutoReset false
                // makes the timer fire once.
                _freezePageTimer = new Timer(freezeDuration * 1000);
                _freezePageTimer.Elapsed += UnfreezePage;
                _freezePageTimer.AutoReset = false;
                _freezePageTimer.Start();
            }
            // Cleared whether or not a freeze started, so the request applies to one page only.
            UIDispatcher.NeedFreezeNextPage = false;
        }

        void UnfreezePage(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so restoring input is moved to the UI
            // thread; the timer is then unsubscribed and closed.
            Utilities.Run.OnUiThread(null, () =>
            {
                IsHitTestVisible = true;
                if (_freezePageTimer != null)
                    _freezePageTimer.Elapsed -= UnfreezePage;
                _freezePageTimer?.Close();
            });

        }

        private static void Service_Button_Clicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // OriginalSource is the control that raised the event; clicks from other BaseControl
            // types are ignored here.
            if (routedEventArgs.OriginalSource is ServiceButton clickedServiceButton)
            {
                SetServiceStatisticType(routedEventArgs.OriginalSource);
                UIDispatcher.ShowService(clickedServiceButton);
            }
        }

        private static void SetServiceStatisticType(object originalSource)
        {
            // Top panel and main banner buttons get their own types; any other service button
            // counts as Categories.
            ServiceStatisticType serviceStatisticType = ServiceStatisticType.Categories;

            if (originalSource is TopServiceButton)
            {
                serviceStatisticType = ServiceStatisticType.TopPanel;
            }
            else if (originalSource is MainBigServiceButton)
            {
                serviceStatisticType = ServiceStatisticType.MainPanel;
            }
            // Written when the variable is absent, or when HasVariable with the Categories value
            // returns true; in every other case the stored value is kept.
            if (!ModuleContext.StatisticAccounter.HasVariable("ServiceSourceStatistic") || ModuleContext.StatisticAccounter.HasVariable("ServiceSourceStatistic", ServiceStatisticType.Categories))
            {
                ModuleContext.StatisticAccounter.AddVariable("ServiceSourceStatistic", (int)serviceStatisticType);
            }
        }

        protected override void OnPageLoaded()
        {
            // Paired with the unsubscribe in OnPageUnloaded, so language changes reach the page
            // only while it is loaded.
            LanguageContext.PropertyChanged += InstancePropertyChanged;
            if (ModuleContext.PaymentsReceiver.LastErrorType.HasValue)
            {
                // Replays an error recorded earlier, then clears it so it is replayed once.
                ModuleContext.PaymentsReceiver.SetErrorType(ModuleContext.PaymentsReceiver.LastErrorType.Value, true, true);
                ModuleContext.PaymentsReceiver.LastErrorType = null;
            }
            base.OnPageLoaded();
        }

        protected override void OnPageUnloaded()
        {
            LanguageContext.PropertyChanged -= InstancePropertyChanged;
            base.OnPageUnloaded();
        }

        private void InstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Utilities.Run.OnUiThread(this, (Action)delegate
            {
                // Refreshing re-evaluates the group items so their text follows the new language;
                // switching to a non-default culture also starts the dispatcher timer.
                if (e.PropertyName == LanguageContext.BindablePath)
                {
                    if (LanguageContext.Culture != LanguageContext.DefaultCulture)
                    {
                        UIDispatcher.StartTimer();
                    }
                    GroupsListBox.Items.Refresh();
                }
            });
        }

        public override void TimerTimeout()
        {
            // Only when Services is the start page does the timeout stay here, resetting language,
            // the card BIN check flag, group selection and button view.
            if (UIDispatcher.StartPage != "Services")
            {
                base.TimerTimeout();
                return;
            }
            LanguageContext.ChangeLanguageToDefault();
            ClientServiceManager.SkipCardBinsCheck = false;
            _context.ResetGroup();
            _context.IsButtonView = false;
        }

        private void SwitchToServices(object sender, RoutedEventArgs e)
        {
            // Back steps out in order: first the button view, then a selected category group, and
            // only then to the start page.
            bool ret = _context.ReturnFromButtonView();          

            if (!ret)
            {
                if (_context.IsCategoryGroupSelected)
                {
                    _context.ResetGroup();
                    return;
                }
                UIDispatcher.LoadStartPage();
            }
        }

        private void LoadMultiServicePage(object sender, RoutedEventArgs e)
        {
            StatisticAccounter.Add(StatisticTypes.AggregatorClick, 1, 0);
            UIDispatcher.LoadMultipleServicesPage();
        }

        /// <summary>
        /// Обрабатываем нажатие на список категорий
        /// Если нажата мышка на главном баннере, то делаем недоступным список категорий для возможности тягать баннер
        /// </summary>
        private void GroupsListBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the ScrollViewer itself leave the list usable for scrolling.
            if (_context.MainBigService != null && _context.ShowHeader && !(e.OriginalSource is ScrollViewer))
            {
                GroupsListBox.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Включаем доступ к списку категорий после отпускания мышки
        /// </summary>
        private void GroupsListBoxMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!GroupsListBox.IsHitTestVisible)
            {
                GroupsListBox.IsHitTestVisible = true;
            }
        }

        #endregion

        #region Dested
        private void CardLoadAction(CardData cardData)
        {
            // Set before the lookup; on failure it is removed and the kiosk lock and dialog are
            // closed, while on success it stays set.
            Variables[ClientServiceVariableKeys.DoNotCloseKioskLock] = true.ToString();
            bool isCategory = true;
            if (!ClientServiceContext.LoadServiceByCardNumberBIN(cardData.Number, out isCategory, true))
            {
                Variables.Remove(ClientServiceVariableKeys.DoNotCloseKioskLock);
                ModuleContext.RequisitesValidator.CloseKioskLock(null);
                UIDispatcher.CloseDialogWindow();
                return;
            }
            // The compound OR adds the flag and keeps any payment sources already set.
            ClientService.PaymentSource |= PaymentSource.BankCardNumberSearch;
        }
        #endregion
    }
}
