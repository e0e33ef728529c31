/*
 * Backs a data-bound services page: it exposes a windowed list of service groups and a paged list
 * of services for either the selected group or the selected button, and raises PropertyChanged so
 * bound views refresh. Group and service lists come from DBContext.ServiceManager and are cached
 * in volatile fields, rebuilt under a lock when a getter finds them null. Navigation runs through
 * the GroupId, ButtonId and CurrentPageNumber setters and ReturnFromButtonView. Each of these
 * clears the relevant cache before changing the page or calling UpdateServices, which loads on an
 * AsyncDataLoader and hands the result back through a setter that raises the notifications. Paging
 * always slices the full cached list by CurrentPageNumber and PageSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Annotations;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.JavaScriptEngine;
using Dispatcher.MessageBoxes;
using Interfaces;
using Interfaces.DataStructures;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.ServiceGroup;
using Interfaces.Statistic;
using log4net;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects;
using Polly;
using Utilities;
using Utilities.ExtensionHelpers;
using static Dispatcher.Context.ModuleContext;
using Commission = Garvifen.BusinessObjects.Commission;
using Service = Garvifen.BusinessObjects.Service.Service;

namespace Dispatcher.PageContext
{
    public class ServicesPageContext : INotifyPropertyChanged
    {
        private readonly ILog logger = LogManager.GetLogger("ServicePageDataContext");
        private readonly AsyncDataLoader asyncDataLoader = new AsyncDataLoader();

        /// <summary>
        /// Filled lazily by Groups under groupLocker and cleared by InvalidateGroups; volatile so
        /// the unlocked null check in Groups sees a fully assigned list.
        /// </summary>
        private volatile List<ServicesGroup> cachedGroups;
        /// <summary>
        /// Full, unpaged service lists for the group view and the button view; null means the next
        /// getter read rebuilds them unless an asynchronous load is running.
        /// </summary>
        private volatile IEnumerable<ServiceInfo> cachedGroupServices;
        private volatile IEnumerable<ServiceInfo> cachedButtonServices;

        /// <summary>
        /// One page count per view mode; the PageCount setter writes whichever matches isButtonView
        /// at the moment a load finishes.
        /// </summary>
        private int buttonPageCount;
        private int groupPageCount;

        /// <summary>
        /// Group-view page saved on entering button view and restored by ReturnFromButtonView when
        /// a non-top group is selected.
        /// </summary>
        private int _lastPageNumber;
        private bool isButtonView;
        private bool _showHeader = true;
        private IDBKioskData kioskData = DependencyManager.Resolve<IDBKioskData>();

        private IGroupDictionary groupDictionary;
        private ServiceInfo _mainBigService;
        private int buttonId;
        private ServiceInfo _currentButton;

        public int WithoutPayMethod => ClientServiceContext.WithoutPayMethod;

        /// <summary>
        /// True only when a cash validator exists, reports payout, and PaymentsReceiver allows
        /// payout; used to enable payout services and passed to every service query.
        /// </summary>
        private bool _isPayoutValidator => (CashValidator != null && CashValidator.IsPayout && PaymentsReceiver.CanPayout);

        /// <summary>
        /// Read from kiosk properties on every access, with 0 as the default; only POS commissions
        /// with this pay method count when enabling top-button services.
        /// </summary>
        protected int PosPayMethod => Dispatcher.Context.DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.TerminalPaymentAcquiringBankId).GetValueOrDefault<int>(0);
        /// <summary>
        /// True only when the property is exactly "1"; any other value, including null, keeps new
        /// services shown.
        /// </summary>
        public bool HideNewServices => kioskData.GetKioskProperty(KioskPropertyKeys.HideNewServices) == "1";

        public bool CanGoUniversalService => UniversalService != null;
        public bool CanGoArmyAssistanceService => ArmyAssistanceService != null;

        /// <summary>
        /// Id 0 equals OthersGroupId, so this entry, appended as the last slot of a windowed Groups
        /// list, makes GroupId move the group window instead of opening a group.
        /// </summary>
        private static readonly ServicesGroup OthersGroup = new ServicesGroup(0, "Другое", "Группа для отображения других групп");
        private static readonly ServicesGroup PaymentSeveralServicesGroup = new ServicesGroup(-2, "Декілька послуг", "Оплата декількох послуг");
        public bool IncludeBigButtonInMainServices { get; set; } = false;
        private IStatisticAccounter _statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>();

        /// <summary>
        /// Sentinel GroupId values: -1 is the top page, 0 the Others slot, -2 the several-services
        /// entry; the GroupId setter treats each specially.
        /// </summary>
        public const int TopGroupId = -1;
        public const int OthersGroupId = 0;
        public const int DefaultPageNumber = 0;
        public const int SeveralServiceButtonId = -2;

        /// <summary>
        /// locker serialises service loads and rebuilds of ServicesForMainBigButton; groupLocker is
        /// separate so a group load never waits behind a service load.
        /// </summary>
        private readonly object locker = new object();
        private readonly object groupLocker = new object();
        /// <summary>
        /// Positions 0 and 1 feed MainMobileService and MainCardService; the whole list is replaced
        /// on each top-group load.
        /// </summary>
        private List<ServiceInfo> ServicesForMainBigButton = new List<ServiceInfo>();
        public int BankingGroupId { get; set; } = 9;
        
        private bool? _disablePaymentBatch = null;
        /// <summary>
        /// Read from kiosk properties once and then cached, so a later change to the property is
        /// not seen by this instance.
        /// </summary>
        public bool DisablePaymentBatch
        {
            get
            {
                if (_disablePaymentBatch.HasValue)
                {
                    return _disablePaymentBatch.Value;
                }
                _disablePaymentBatch = kioskData.GetKioskProperty(KioskPropertyKeys.DisablePaymentBatch) == "1";
                return _disablePaymentBatch.Value;
            }
        }

        /// <summary>
        /// Universal and army services are loaded first so their properties and CanGo flags hold
        /// values from the start. The two service commands treat their parameter as a flag: "True"
        /// gives true, while null or a non-boolean string gives false.
        /// </summary>
        public ServicesPageContext()
        {
            LoadUniversalServices();
            GoBackwardCommand = new RelayCommand(o => Backward());
            GoForwardCommand = new RelayCommand(o => Forward());
            GoUniversalService = new RelayCommand(o => UIDispatcher.ShowService(UniversalService, o != null && bool.TryParse(o.ToString(), out bool flag) && flag), x => CanGoUniversalService);
            GoArmyAssistanceService = new RelayCommand(o => UIDispatcher.ShowServiceOrButton(ArmyAssistanceService, o != null && bool.TryParse(o.ToString(), out bool flag) && flag), x => CanGoArmyAssistanceService);
            MultiServiceCommand = new RelayCommand(o => LoadMultiServiceId());
        }

        /// <summary>
        /// Starts on the top page, so a new context shows top services until another group is
        /// chosen.
        /// </summary>
        private int groupId = TopGroupId;

        /// <summary>
        /// Chained after the parameterless constructor, so commands and universal services exist
        /// before sizes are set; DisplayGroupCount also raises a Groups notification.
        /// </summary>
        public ServicesPageContext(int pageSize, int displayGroups) : this()
        {
            PageSize = pageSize;
            DisplayGroupCount = displayGroups;
        }

        /// <summary>
        /// Resolved on first use and kept for later sort-order lookups.
        /// </summary>
        protected IGroupDictionary GroupDictionary => groupDictionary ?? (groupDictionary = DependencyManager.Resolve<IGroupDictionary>());

        public int ColumnCount { get; set; }

        public bool ShowHeader
        {
            get => _showHeader;
            set
            {
                if (value == _showHeader) return;
                _showHeader = value;
                NotifyPropertyChanged(nameof(ShowHeader));
            }
        }

        /// <summary>
        /// When all groups fit, the cached list itself is returned. Otherwise a window starts at
        /// GroupOffset and OthersGroup is appended. Example: 10 groups, DisplayGroupCount 6, offset
        /// 0, not multi-service: Take 5 gives groups 0-4, plus Others makes 6 slots. In
        /// multi-service mode Take 6 plus Others gives 7 entries.
        /// </summary>
        public List<ServicesGroup> Groups
        {
            get
            {
                if (cachedGroups == null)
                {
                    lock (groupLocker)
                    {
                        if (cachedGroups == null)
                        {
                            cachedGroups = Dispatcher.Context.DBContext.ServiceManager.Groups;
                            // The count is taken before sorting; ordering by GroupDictionary sort
                            // order leaves it unchanged.
                            GroupsCount = cachedGroups.Count;
                            cachedGroups = cachedGroups.OrderBy(o => GroupDictionary.GetSortOrder(o.GroupID)).ToList();
                        }
                    }
                }
                // Read on every access, so switching multi-service mode changes the window size on
                // the next read.
                var isMultiService = ClientServiceContext.IsMultiService;
                List<ServicesGroup> targetGroups;
                if (GroupsCount <= DisplayGroupCount)
                {
                    targetGroups = cachedGroups;
                }
                else
                {
                    targetGroups = cachedGroups
                        .Skip(GroupOffset)
                        .Take(!isMultiService
                            ? DisplayGroupCount - 1
                            : DisplayGroupCount)
                        .ToList();
                    targetGroups.Add(OthersGroup);
                }
                return targetGroups;
            }
        }

        /// <summary>
        /// Only the current page of the active view, not the whole cached list.
        /// </summary>
        public IEnumerable<ServiceInfo> Services => isButtonView ? ButtonServices : GroupServices;

        /// <summary>
        /// The shown services that are new (the top page puts up to ColumnCount of them first).
        /// </summary>
        public IEnumerable<ServiceInfo> NewServices => Services?.Where(s => s.IsNewService).ToList();

        /// <summary>
        /// Builds the top-button list, fills its null slots from a second query, then sets
        /// IsEnabled on every entry. Example: top list [A, null, null] and extras [X] give [A, X,
        /// null]; the loop stops once the extras run out. Monitor locks are reentrant, so calling
        /// this from LoadGroupServices while GroupServices already holds locker does not block.
        /// </summary>
        private void LoadServicesForMainBigButton(int payMethodId = 0, bool includePayoutService = false)
        {
            lock (locker)
            {
                ServicesForMainBigButton = new List<ServiceInfo>();
                ServicesForMainBigButton.AddRange(Dispatcher.Context.DBContext.ServiceManager.GetServicesForTopButtons(payMethodId, includePayoutService, IsCart) ?? new List<ServiceInfo>());
                if (ServicesForMainBigButton.Any(x => x == null))
                {
                    var extraServicesForMainBigButton =
                        Dispatcher.Context.DBContext.ServiceManager.GetServiceForMainButton(null, payMethodId, includePayoutService, IsCart) ??
                        new List<ServiceInfo>();
                    var index_extra = 0;
                    while (extraServicesForMainBigButton.Count > 0 && index_extra < extraServicesForMainBigButton.Count &&
                           ServicesForMainBigButton.Any(x => x == null))
                    {
                        var index_null = ServicesForMainBigButton.FindIndex(x => x == null);
                        ServicesForMainBigButton[index_null] = extraServicesForMainBigButton[index_extra];
                        index_extra++;
                    }
                }

                var posPayMethod = PosPayMethod;
                var posType = PaymentMethodTypes.POSPayment.GetId();
                // A plain service is enabled when some commission, after dropping POS commissions
                // for any method other than PosPayMethod, uses a method other than
                // WithoutPayMethod, and the service is not in technical break. Payout services
                // also need _isPayoutValidator. Button entries ask ServiceManager instead.
                ServicesForMainBigButton.ForEach(y =>
                {
                    if (y != null && y.ButtonInfo == null)
                    {
                        y.IsEnabled = y.PayCommissions
                                          .Where(x => x.PaymentMethod.PayMethodType() != posType || x.PaymentMethod == posPayMethod).Any(x => x.PaymentMethod != WithoutPayMethod) && !(y.Service?.InTechnicalBrake ?? false);
                        if ((y.Service?.IsPayoutService ?? false) && !_isPayoutValidator) y.IsEnabled = false;
                    }
                    if (y?.ButtonInfo != null)
                        y.IsEnabled = Dispatcher.Context.DBContext.ServiceManager.GetIsEnabledButton(y.ID, WithoutPayMethod);
                });
                // Both properties read fixed list positions, so bindings must be told whenever the
                // list is rebuilt.
                NotifyPropertyChanged(nameof(MainMobileService));
                NotifyPropertyChanged(nameof(MainCardService));
            }
        }

        /// <summary>
        /// ElementAtOrDefault yields null when the list is shorter, so views must handle missing
        /// top entries.
        /// </summary>
        public ServiceInfo MainMobileService => ServicesForMainBigButton.ElementAtOrDefault(0);
        public ServiceInfo MainCardService => ServicesForMainBigButton.ElementAtOrDefault(1);

        public ServiceInfo MainBigService
        {
            get => _mainBigService;
            private set
            {
                // Compared by reference; assigning the same instance raises no notification.
                if (_mainBigService == value)
                    return;
                _mainBigService = value;
                NotifyPropertyChanged(nameof(MainBigService));
            }
        }

        /// <summary>
        /// Double-checked load of the full list; skipped while an asynchronous load runs, so the
        /// getter returns null instead of starting a second load. The slice is the current page:
        /// PageSize 8, page 2 gives items 16-23.
        /// </summary>
        private IEnumerable<ServiceInfo> GroupServices
        {
            get
            {
                if (cachedGroupServices == null && !IsLoadingInProgress)
                {
                    lock (locker)
                    {
                        if (cachedGroupServices == null)
                            cachedGroupServices = LoadGroupServices();
                    }
                }
                return cachedGroupServices?.Skip(CurrentPageNumber * PageSize).Take(PageSize);
            }
            // Assigned by the UpdateServices callback; NotifyServicesChanged makes bindings read
            // the new page.
            set
            {
                cachedGroupServices = value;
                NotifyServicesChanged();
            }
        }

        /// <summary>
        /// Same caching and paging as GroupServices, but filled from the services of ButtonId.
        /// </summary>
        private IEnumerable<ServiceInfo> ButtonServices
        {
            get
            {
                if (cachedButtonServices == null && !IsLoadingInProgress)
                {
                    lock (locker)
                    {
                        if (cachedButtonServices == null)
                            cachedButtonServices = LoadButtonServices();
                    }
                }
                return cachedButtonServices?.Skip(CurrentPageNumber*PageSize).Take(PageSize);
            }
            set
            {
                cachedButtonServices = value;
                NotifyServicesChanged();
            }
        }

        public bool IsTopServicesShown => !IsButtonView && GroupId == TopGroupId;

        public bool IsTopServicesHidden => !IsTopServicesShown;

        /// <summary>
        /// Besides switching mode, leaving button view clears the statistic variables that recorded
        /// the button source.
        /// </summary>
        public bool IsButtonView
        {
            get => isButtonView;
            set
            {
                SetIsButtonView(value);
                NotifyIsButtonViewChanged();
                if (!value)
                {
                    Dispatcher.Context.ModuleContext.StatisticAccounter.ClearVariables();
                }
            }
        }

        /// <summary>
        /// Acts only on an actual change. Entering button view saves the group page for
        /// ReturnFromButtonView, then either direction resets to page 0, which raises
        /// NotifyServicesChanged only if the page was not already 0.
        /// </summary>
        public void SetIsButtonView(bool value)
        {
            if (isButtonView != value)
            {
                isButtonView = value;
                if (value)
                {
                    _lastPageNumber = CurrentPageNumber;
                }
                CurrentPageNumber = DefaultPageNumber;
            }
        }

        private void NotifyIsButtonViewChanged()
        {
            // On the top page the header is forced back on, which also shrinks PageSize back to
            // its base value.
            if (GroupId == TopGroupId && !ShowHeader)
            {
                ShowHeader = true;
            }
            NotifyPropertyChanged(nameof(IsTopServicesShown));
            NotifyPropertyChanged(nameof(IsTopServicesHidden));
            NotifyPropertyChanged(nameof(BankingGroupId));
            NotifyPropertyChanged(nameof(IsButtonView));

            // Если окно кнопок скрыто, обновляем окно групп.
            if (!isButtonView)
            {
                NotifyServicesChanged();
            }
        }

        /// <summary>
        /// Ceiling division: 17 items at PageSize 8 give 2 + 1 = 3 pages, 16 give 2, 0 give 0.
        /// PageSize must be positive; 0 raises DivideByZeroException.
        /// </summary>
        private int CalcPageCount(int itemsCount)
        {
            return itemsCount / PageSize + Math.Min(itemsCount % PageSize, 1);
        }

        /// <summary>
        /// Only drops the cache; callers must raise the Groups notification themselves, as Update
        /// does.
        /// </summary>
        public void InvalidateGroups()
        {
            cachedGroups = null;
        }

        /// <summary>
        /// Passed to GetServiceInfoTop as a status callback. It builds a minimal ServiceInfo
        /// carrying only the id and activation flag, and reports false for any id already shown as
        /// MainBigService, MainMobileService or MainCardService.
        /// </summary>
        private bool GetServiceStatusWrapper(int id, bool activated)
        {
            var serviceInfo = new ServiceInfo
            {
                Service = new Service
                {
                    Activated = activated,
                    ServiceID = id
                }
            };


            return 
                (id == MainBigService?.ID ||
                 id == MainMobileService?.ID ||
                 id == MainCardService?.ID)
                    ? false
                    : ClientServiceContext.GetServiceStatus(serviceInfo) == ServiceStatus.Available;
        }

        #region Листание пользователем

        /// <summary>
        /// True while groups beyond the current window remain. The window ends at GroupOffset plus
        /// the number of groups shown, which excludes the Others slot outside multi-service mode.
        /// </summary>
        private bool NeedGroupOffset =>
            GroupOffset + (ClientServiceContext.IsMultiService ? DisplayGroupCount : DisplayGroupCount - 1) < GroupsCount;

        /// <summary>
        /// Advances the window by the number of real groups it holds outside multi-service mode,
        /// wrapping to 0 at the end. Example: 10 groups, DisplayGroupCount 6: offset 0 moves to 5,
        /// because 0+5&lt;10; offset 5 wraps to 0, because 5+5 is not below 10.
        /// </summary>
        private void MoveGroupOffset()
        {
            if (NeedGroupOffset)
            {
                GroupOffset += DisplayGroupCount - 1;
            }
            else
            {
                GroupOffset = 0;
            }
        }

        /// <summary>
        /// Records a statistic, then either runs the multiple-services window command when batching
        /// is disabled, or shows the basket selection message box on the UI thread.
        /// </summary>
        private void LoadMultiServiceId()
        {
            _statisticAccounter.Add(StatisticTypes.DebugToConsole, 1);
            if (DisablePaymentBatch)
            {
                Dispatcher.Commands.WindowCommands.LoadMultiplyServicesShow.Execute(null);
                return;
            }
            Run.OnUiThread(null, () => UIDispatcher.ShowMessageBox(new MessageBoxSelectBasketOfPayments(), 20, true, false, true), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Выбрать группу для отображения
        /// Возврат из группы происходит при выборе TopGroup
        /// </summary>
        public int GroupId
        {
            get => groupId;
            // Sentinels come first and never change groupId: Others moves the group window, and
            // the several-services id opens multi-service selection. Any other id must exist in
            // cachedGroups, so while groups are unloaded every non-top id is logged and ignored.
            set
            {
                if (value == OthersGroupId)
                {
                    MoveGroupOffset();
                    NotifyPropertyChanged(nameof(Groups));
                    return;
                }
                if (value == SeveralServiceButtonId)
                {
                    LoadMultiServiceId();
                    NotifyPropertyChanged(nameof(CurrentGroup));
                    return;
                }

                var availableGroup = cachedGroups?.Any(servicesGroup => servicesGroup.GroupID == value) ?? false;

                if (value != TopGroupId &&
                    !availableGroup)
                {
                    logger.ErrorFormat("Не удалось найти группу №{0}", value);
                    return;
                }

                if (value == TopGroupId)
                {
                    ShowHeader = true;
                }
                else
                {
                    ShowHeader = false;
                }
                // Leaving button view here also resets the page before the group change below.
                SetIsButtonView(false);
                if (groupId != value)
                {
                    // The cache is cleared before the page changes, so the reload triggered by
                    // either branch reads the new group. If the page is already 0,
                    // CurrentPageNumber would raise nothing, so UpdateServices is called directly.
                    cachedGroupServices = null;
                    groupId = value;
                    if (CurrentPageNumber != DefaultPageNumber)
                    {
                        CurrentPageNumber = DefaultPageNumber;
                    }
                    else
                    {
                        UpdateServices();
                    }
                    
                    

                    NotifyPropertyChanged(nameof(GroupId));
                    NotifyPropertyChanged(nameof(IsTopServicesShown));
                    NotifyPropertyChanged(nameof(IsTopServicesHidden));
                    NotifyPropertyChanged(nameof(IsTopGroupSelected));
                    NotifyPropertyChanged(nameof(IsCategoryGroupSelected));
                    NotifyPropertyChanged(nameof(CurrentGroup));
                    // Statistics record the group as the source of later service choices and drop
                    // any button source.
                    Dispatcher.Context.ModuleContext.StatisticAccounter.AddVariable("ServiceSourceStatisticGroupId", groupId);
                    Dispatcher.Context.ModuleContext.StatisticAccounter.RemoveVariable("ServiceSourceStatisticButtonId");
                }
                // Runs even when the group is unchanged, so reselecting a group still resets the
                // header and refreshes the services.
                NotifyIsButtonViewChanged();
            }
        }

        /// <summary>
        /// Goes through the GroupId setter, so the top page is validated, notified and reloaded
        /// before the window resets to the first groups.
        /// </summary>
        public void ResetGroup()
        {
            GroupId = ServicesGroup.TopGroup.GroupID;
            GroupOffset = 0;
            Dispatcher.Context.ModuleContext.StatisticAccounter.ClearVariables();
            Dispatcher.Context.ModuleContext.ClientServiceManager.SkipCardBinsCheck = false;
        }

        /// <summary>
        /// Wraps the button in a ServiceInfo that has no Service, only ButtonInfo.
        /// </summary>
        public void SetCurrentButton(ButtonInfo currentButton)
        {
            CurrentButton = new ServiceInfo { ButtonInfo = currentButton };
        }

        /// <summary>
        /// Always reloads, even for the same id. The cache is cleared first; IsButtonView saves the
        /// group page on first entry. Hiding the header enlarges PageSize by PageSizeOffset before
        /// UpdateServices slices the new list.
        /// </summary>
        public int ButtonId
        {
            get => buttonId;
            set
            {
                cachedButtonServices = null;
                buttonId = value;
                IsButtonView = true;
                ShowHeader = false;
                CurrentPageNumber = DefaultPageNumber;
                NotifyPropertyChanged(nameof(ButtonId));
                UpdateServices();
            }
        }

        public ServiceInfo CurrentButton
        {
            get => _currentButton;
            set
            {
                if (value != _currentButton)
                {
                    _currentButton = value;
                    NotifyPropertyChanged(nameof(CurrentButton));
                }
            }
        }

        public bool IsTopGroupSelected => GroupId == TopGroupId;

        public bool IsCategoryGroupSelected => !IsTopGroupSelected;

        /// <summary>
        /// Null before groups load and on the top page, since no group has id -1.
        /// </summary>
        public ServicesGroup CurrentGroup
        {
            get
            {
                // Если списка групп ещё нет, то его нельзя использовать для обращения к отдельному элементу.
                return cachedGroups?.FirstOrDefault(o => o.GroupID == GroupId);
            }
            // Null is ignored; other values go through GroupId, so unknown groups are rejected
            // there.
            set
            {
                if (value != null)
                {
                    GroupId = value.GroupID;
                    logger.InfoFormat("Выбрана группа #{0}", GroupId);
                }
            }
        }

        /// <summary>
        /// Drives the GroupsCount &lt;= DisplayGroupCount check in Groups, so changing it can
        /// switch windowing on or off.
        /// </summary>
        public int DisplayGroupCount
        {
            get { return displayGroupCount; }
            set
            {
                displayGroupCount = value;
                NotifyPropertyChanged(nameof(DisplayGroupCount));
                NotifyPropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// Does not clear the service caches; it takes effect on the next load.
        /// </summary>
        public bool IncludePayoutService
        {
            get => _includePayoutService;
            set
            {
                _includePayoutService = value;
                NotifyPropertyChanged(nameof(IncludePayoutService));
                NotifyPropertyChanged(nameof(CurrentGroup));
                NotifyPropertyChanged(nameof(Groups));
            }
        }

        public bool IsCart
        {
            get => _isCart;
            set
            {
                _isCart = value;
                NotifyPropertyChanged(nameof(IsCart));
                NotifyPropertyChanged(nameof(CurrentGroup));
                NotifyPropertyChanged(nameof(Groups));
            }
        }


        private int displayGroupCount;
        private bool _includePayoutService;
        private bool _isCart;
        private int groupOffset;

        /// <summary>
        /// No bounds check: an offset past the last group leaves Groups with only the Others slot.
        /// </summary>
        public int GroupOffset
        {
            get => groupOffset; set
            {
                groupOffset = value;
                NotifyPropertyChanged(nameof(GroupOffset));
                NotifyPropertyChanged(nameof(CurrentGroup));
                NotifyPropertyChanged(nameof(Groups));
            }
        }
        /// <summary>
        /// Set by Groups on each reload of the group list.
        /// </summary>
        public int GroupsCount { get; set; }

        /// <summary>
        /// Changed only by paging and navigation; any change raises NotifyServicesChanged so
        /// bindings read the new slice.
        /// </summary>
        public int CurrentPageNumber
        {
            get => currentPageNumber;
            private set
            {
                if (currentPageNumber != value)
                {
                    currentPageNumber = value;
                    NotifyServicesChanged();
                }
            }
        }

        /// <summary>
        /// Reads the count of the current mode; the setter raises notifications only when that
        /// mode's count actually changes.
        /// </summary>
        public int PageCount
        {
            get
            {
                return IsButtonView
                    ? buttonPageCount
                    : groupPageCount;
            }
            private set
            {
                var fireProperty = false;
                if (isButtonView)
                {
                    if (buttonPageCount != value)
                    {
                        buttonPageCount = value;
                        fireProperty = true;
                    }
                }
                else
                {
                    if (groupPageCount != value)
                    {
                        groupPageCount = value;
                        fireProperty = true;
                    }
                }

                if (fireProperty)
                {
                    NotifyPropertyChanged(nameof(CanGoBackward));
                    NotifyPropertyChanged(nameof(CanGoForward));
                    NotifyPropertyChanged(nameof(IsDefaultPage));
                }
            }
        }

        private int currentPageNumber;
        private int pageSize;

        /// <summary>
        /// With the header hidden, pages grow by PageSizeOffset: base 8 and offset 4 give 12 items
        /// per page. The setter clears only the group cache.
        /// </summary>
        public int PageSize
        {
            get
            {
                if (!ShowHeader)
                {
                    return pageSize + PageSizeOffset;
                }
                return pageSize;
            }
            set
            {
                cachedGroupServices = null;
                pageSize = value;
            }
        }

        public int PageSizeOffset { get; set; }

        /// <summary>
        /// Never negative: PageCount 0 still gives last page 0.
        /// </summary>
        public int LastPage => Math.Max(PageCount - 1, 0);

        public bool IsDefaultPage => CurrentPageNumber == DefaultPageNumber;
        /// <summary>
        /// Set by UpdateServices and cleared in its callbacks; while true the service getters do
        /// not load synchronously.
        /// </summary>
        private bool IsLoadingInProgress = false;

        public bool CanGoBackward => CanMove(Direction.Backward);

        public bool CanGoForward => CanMove(Direction.Forward);

        public void Forward()
        {
            if (CanMove(Direction.Forward))
            {
                Move(Direction.Forward);
            }
        }

        public void Backward()
        {
            if (CanMove(Direction.Backward))
            {
                Move(Direction.Backward);
            }
        }

        public ICommand GoBackwardCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }

        public ICommand GoUniversalService { get; private set; }

        public ICommand GoArmyAssistanceService { get; private set; }

        public ICommand MultiServiceCommand { get; private set; }
        #endregion

        public ServiceInfo UniversalService { get; private set; }

        public ServiceInfo ArmyAssistanceService { get; private set; }

        private void LoadUniversalServices()
        {
            LoadUniversalService();
            LoadArmyAssistanceService();
        }

        /// <summary>
        /// Both branches notify, so CanGoUniversalService bindings refresh whether the service
        /// appears or disappears.
        /// </summary>
        private void LoadUniversalService()
        {
            var universal = DBContext.ServiceManager.GetUniversalPaymentService();
            if (universal != null)
            {
                UniversalService = universal;
                NotifyPropertyChanged(nameof(UniversalService));
                NotifyPropertyChanged(nameof(CanGoUniversalService));
            }
            else
            {
                UniversalService = null;
                NotifyPropertyChanged(nameof(UniversalService));
                NotifyPropertyChanged(nameof(CanGoUniversalService));
            }
        }

        /// <summary>
        /// Same pattern as LoadUniversalService, for ArmyAssistanceService and its CanGo flag.
        /// </summary>
        private void LoadArmyAssistanceService()
        {
            var universal = DBContext.ServiceManager.GetArmyAssistanceService();
            if (universal != null)
            {
                ArmyAssistanceService = universal;
                NotifyPropertyChanged(nameof(ArmyAssistanceService));
                NotifyPropertyChanged(nameof(CanGoArmyAssistanceService));
            }
            else
            {
                ArmyAssistanceService = null;
                NotifyPropertyChanged(nameof(ArmyAssistanceService));
                NotifyPropertyChanged(nameof(CanGoArmyAssistanceService));
            }
        }

        /// <summary>
        /// Forward while below LastPage: with PageCount 3, pages 0 and 1 can advance and page 2
        /// cannot.
        /// </summary>
        private bool CanMove(Direction direction)
        {
            switch (direction)
            {
                case Direction.Forward:
                    return CurrentPageNumber < LastPage;
                case Direction.Backward:
                    return CurrentPageNumber > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Performs no bounds check; Forward and Backward call CanMove first.
        /// </summary>
        private void Move(Direction direction)
        {
            switch (direction)
            {
                case Direction.Forward:
                    CurrentPageNumber++;

                    break;
                case Direction.Backward:
                    CurrentPageNumber--;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Caches are cleared first, so the notifications and UpdateServices that follow rebuild
        /// groups and services instead of reusing stale lists.
        /// </summary>
        public void Update()
        {
            InvalidateGroups();
            InvalidateServices();
            NotifyPropertyChanged(nameof(Groups));
            NotifyPropertyChanged(nameof(CurrentGroup));
            UpdateServices();
            LoadUniversalServices();
            NotifyPropertyChanged(nameof(IsTopServicesShown));
            NotifyPropertyChanged(nameof(IsTopServicesHidden));
            NotifyPropertyChanged(nameof(IsTopGroupSelected));
            NotifyPropertyChanged(nameof(IsCategoryGroupSelected));
        }

        private void InvalidateServices()
        {
            cachedGroupServices = null;
            cachedButtonServices = null;
        }

        /// <summary>
        /// Besides paging notifications, it recomputes MainBigService on every call;
        /// LoadGroupServices uses that value on the next top-page load. Outside the top page it
        /// also starts the UI timer.
        /// </summary>
        private void NotifyServicesChanged()
        {
            NotifyPropertyChanged(nameof(Services));
            NotifyPropertyChanged(nameof(NewServices));
            NotifyPropertyChanged(nameof(CanGoBackward));
            NotifyPropertyChanged(nameof(CanGoForward));
            NotifyPropertyChanged(nameof(IsDefaultPage));

            // act like a property 
            MainBigService = DBContext.ServiceManager.GetServiceForGroupButton(_isPayoutValidator && PaymentsReceiver.CanPayout, WithoutPayMethod);

            if (GroupId != TopGroupId)
            {
                UIDispatcher.StartTimer();
            }
        }

        /// <summary>
        /// Sets PageCount as a side effect, so it must run while isButtonView still matches button
        /// view.
        /// </summary>
        private List<ServiceInfo> LoadButtonServices()
        {
            var payMethodId = ClientServiceContext.PayMethod;
            var buttonServices = Dispatcher.Context.DBContext.ServiceManager.GetServicesForButton(ButtonId, payMethodId, WithoutPayMethod, IncludePayoutService, _isPayoutValidator, IsCart);
            PageCount = CalcPageCount(buttonServices.Count);
            return buttonServices;
        }

        /// <summary>
        /// On the top page the big-button list is loaded first, so GetServiceStatusWrapper can
        /// exclude MainMobileService and MainCardService. Other groups refresh universal services
        /// instead. HideNewServices passes 0 instead of ColumnCount as the count of new services.
        /// </summary>
        private List<ServiceInfo> LoadGroupServices()
        {
            {
                var groupId = GroupId;
                var payMethodId = ClientServiceContext.PayMethod;
                if (groupId == TopGroupId)
                {
                    LoadServicesForMainBigButton(payMethodId, IncludePayoutService);
                }
                else
                {
                    LoadUniversalServices();
                }
                lock (locker)
                {
                    List<ServiceInfo> groupServices;
                    if (groupId == TopGroupId)
                    {
                        // When the big button is included, one fewer top service is requested and
                        // the big button goes to index 0: PageSize 8 gives 7 services plus the
                        // button.
                        var includeBigButton = IncludeBigButtonInMainServices && MainBigService != null;
                        groupServices = DBContext.ServiceManager.GetServiceInfoTop(
                            includeBigButton ? PageSize - 1 : PageSize,
                            HideNewServices ? 0 : ColumnCount,
                            GetServiceStatusWrapper,
                            payMethodId, WithoutPayMethod, IncludePayoutService, _isPayoutValidator, IsCart);

                        if (includeBigButton && groupServices != null)
                            groupServices?.Insert(0, MainBigService);
                    }
                    else
                    {
                        groupServices = Dispatcher.Context.DBContext.ServiceManager.GetServicesForGroup(groupId, payMethodId, WithoutPayMethod, IncludePayoutService, _isPayoutValidator, IsCart);
                    }
                    // A null result counts as zero items, so PageCount becomes 0 and LastPage 0.
                    PageCount = CalcPageCount(groupServices?.Count ?? 0);
                    return groupServices;
                }
            }
        }

        /// <summary>
        /// The flag is set before scheduling so the getters do not start a parallel synchronous
        /// load; each callback stores its result through the setter, which raises the change
        /// notifications.
        /// </summary>
        private void UpdateServices()
        {
            IsLoadingInProgress = true;
            if (isButtonView)
            {
                asyncDataLoader.SheduleWork(LoadButtonServices, o =>
                {
                    ButtonServices = o;
                    IsLoadingInProgress = false;
                });
            }
            else
            {
                asyncDataLoader.SheduleWork(LoadGroupServices, o =>
                {
                    GroupServices = o;
                    IsLoadingInProgress = false;
                });
            }
        }

        /// <summary>
        /// Climbs nested buttons one level at a time; at a root button it returns to group view and
        /// restores the saved page only when a non-top group is selected. Returns false when not in
        /// button view, so the caller can handle going back itself.
        /// </summary>
        public bool ReturnFromButtonView()
        {
            if (IsButtonView)
            {
                var parentButtonId = DBContext.ServiceManager.ParentButtonId(ButtonId);
                if (parentButtonId != null)
                {
                    ButtonId = parentButtonId.Value;
                    SetCurrentButton(DBContext.ServiceManager.GetButtonInfo(ButtonId));
                }
                else
                {
                    // Сохраняем номер страницы с группами.
                    IsButtonView = false;
                    // IsButtonView = false has just reset the page to 0, so the saved group page
                    // is restored after it.
                    if (CurrentGroup != null)
                    {
                        CurrentPageNumber = _lastPageNumber;
                    }
                    if (GroupId == TopGroupId)
                    {
                        ShowHeader = true;
                    }
                }
                return true;
            }
            return false;
        }

        public IBindableStorage OverrideUids => ClientServiceContext.OverrideUids;

        private enum Direction
        {
            Forward,
            Backward
        }
    }
}
