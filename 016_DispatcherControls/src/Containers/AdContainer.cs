/*
 * Shows one advertising banner and handles clicks on it. The ad is picked from an IAdProvider by
 * placement and current client service, and its image is loaded through a cached image repository
 * shared by all instances. Ads are fetched on initialization, in SetParams, and from
 * OnPropertyUpdated when the placement or service id changes. The _loaded flag decides whether
 * those property changes may fetch. A static ClearAds event links every subscribed instance, so
 * one ClearAd call reaches all of them, and requisites validation events are passed on to the
 * provider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Interfaces;
using Garvifen.BusinessObjects.Ad;
using Utilities;
using Interfaces.Repository;
using Interfaces.UI;
using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Newtonsoft.Json;
using System.Linq;
using Interfaces.DB.Enums;
using Dispatcher.Controls.Base;
using Interfaces.ClientService;
using Interfaces.RequisitesValidation;

namespace Dispatcher.Controls.Containers
{
    public class AdContainer : BaseControl
    {
        #region Fields

        /// <summary>
        /// Kiosk id parsed from the kiosk properties in the constructor. TryParse leaves it 0 when
        /// the stored value is not an integer, and it is written into each click statistic.
        /// </summary>
        private readonly int _kioskId;
        private readonly IDBEventManager _dbEventManager;
        private readonly IClientServiceManager _clientServiceManager;
        private readonly IClientServiceContext _clientServiceContext;
        private readonly IRequisitesValidator _requisitesValidator;
        private readonly IDBServiceManager _serviceManager;
        private readonly IUIManager _UIManager;

        /// <summary>
        /// Gate for OnPropertyUpdated: a placement or service id change fetches the ad only while
        /// this is true. SetParams and Clear close it while they set properties themselves, so
        /// those sets cause no extra fetch.
        /// </summary>
        private bool _loaded;

        #endregion

        #region DependencyProperties

        /// <summary>
        /// All seven properties share PropertyChangedCallback. AdPlacement defaults to Undefined, a
        /// placement for which no ad is ever fetched.
        /// </summary>
        public static readonly DependencyProperty AdSourceProperty = DependencyProperty.Register("AdSource", typeof(BitmapImage), typeof(AdContainer),
            new PropertyMetadata(default(BitmapImage), PropertyChangedCallback));

        public static readonly DependencyProperty IsActionEnabledProperty = DependencyProperty.Register("IsActionEnabled", typeof(bool), typeof(AdContainer),
            new PropertyMetadata(default(bool), PropertyChangedCallback));

        public static readonly DependencyProperty AdProviderProperty =
            DependencyProperty.Register("AdProvider", typeof(IAdProvider), typeof(AdContainer),
            new PropertyMetadata(default(IAdProvider), PropertyChangedCallback));

        public static readonly DependencyProperty CurrentServiceIdProperty =
            DependencyProperty.Register("CurrentServiceId", typeof(int?), typeof(AdContainer),
            new PropertyMetadata(default(int?), PropertyChangedCallback));

        public static readonly DependencyProperty AdPlacementProperty =
            DependencyProperty.Register("AdPlacement", typeof(AdPlace), typeof(AdContainer),
            new PropertyMetadata(AdPlace.Undefined, PropertyChangedCallback));

        public static readonly DependencyProperty CurrentAdProperty = DependencyProperty.Register("CurrentAd", typeof(AdData), typeof(AdContainer), 
            new PropertyMetadata(default(AdData), PropertyChangedCallback));

        public static readonly DependencyProperty SetParametersManuallyProperty =
            DependencyProperty.Register("SetParametersManually", typeof(bool), typeof(AdContainer), new PropertyMetadata(default(bool), PropertyChangedCallback));

        #endregion

        #region Properties

        /// <summary>
        /// Static, so one invocation list spans every live instance: each constructor adds its
        /// Clear handler and each Unloaded removes it.
        /// </summary>
        private static EventHandler ClearAds;

        /// <summary>
        /// Resolved on first access and then shared by all instances.
        /// </summary>
        private static ICachedImageRepository _cachedImageRepository;
        public ICachedImageRepository CachedImageRepository
        {
            get { return _cachedImageRepository ?? (_cachedImageRepository = DependencyManager.Resolve<ICachedImageRepository>()); }
        }

        public BitmapImage AdSource
        {
            get { return (BitmapImage)GetValue(AdSourceProperty); }
            set { SetValue(AdSourceProperty, value); }
        }

        public bool IsActionEnabled
        {
            get { return (bool)GetValue(IsActionEnabledProperty); }
            set { SetValue(IsActionEnabledProperty, value); }
        }

        public IAdProvider AdProvider
        {
            get { return (IAdProvider)GetValue(AdProviderProperty); }
            set { SetValue(AdProviderProperty, value); }
        }

        public int? CurrentServiceId
        {
            get { return (int?)GetValue(CurrentServiceIdProperty); }
            set { SetValue(CurrentServiceIdProperty, value); }
        }

        public AdPlace AdPlacement
        {
            get { return (AdPlace)GetValue(AdPlacementProperty); }
            set { SetValue(AdPlacementProperty, value); }
        }

        public AdData CurrentAd
        {
            get { return (AdData)GetValue(CurrentAdProperty); }
            set { SetValue(CurrentAdProperty, value); }
        }

        public bool SetParametersManually
        {
            get { return (bool)GetValue(SetParametersManuallyProperty); }
            set { SetValue(SetParametersManuallyProperty, value); }
        }
        #endregion

        /// <summary>
        /// Runs the ad's action and click logging before the base raises the click event.
        /// </summary>
        protected override RoutedEventArgs RaiseClickedEvent()
        {
            OnBannerClick();
            return base.RaiseClickedEvent();
        }

        #region Constructors

        static AdContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdContainer), new FrameworkPropertyMetadata(typeof(AdContainer)));
        }

        public AdContainer()
        {
            // Set before _clientServiceContext is resolved, so if this change reaches
            // OnPropertyUpdated, that field is still null there; its null check covers this case.
            AdProvider = DependencyManager.Resolve<IAdProvider>();

            var cachedSettings = DependencyManager.Resolve<IDBKioskData>();
            _dbEventManager = DependencyManager.Resolve<IDBEventManager>();

            _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();
            _clientServiceContext = DependencyManager.Resolve<IClientServiceContext>();
            _requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>();

            _serviceManager = DependencyManager.Resolve<IDBServiceManager>();
            _UIManager = DependencyManager.Resolve<IUIManager>();

            ClearAds += Clear;

            _requisitesValidator.AdvertisementValidation += AdvertisementValidation;

            Unloaded += AdContainer_Unloaded;
            Initialized += AdContainer_Initialized;

            Int32.TryParse(cachedSettings.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.id), out _kioskId);
        }

        /// <summary>
        /// Automatic setup for controls not configured through SetParams: opens the gate and
        /// fetches the first ad if a placement is already set. With SetParametersManually true
        /// nothing happens here, and _loaded stays false until SetParams runs.
        /// </summary>
        private void AdContainer_Initialized(object sender, EventArgs e)
        {
            if (!SetParametersManually)
            {
                _loaded = true;
                if (AdPlacement != AdPlace.Undefined)
                {
                    CurrentAd = AdProvider.Get(AdPlacement, CurrentServiceId);
                    UpdateBannerImage();
                }
            }
        }

        /// <summary>
        /// Detaches from the static event and the validator, so an unloaded control gets no further
        /// clear or validation calls.
        /// </summary>
        private void AdContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            ClearAds -= Clear;
            _requisitesValidator.AdvertisementValidation -= AdvertisementValidation;
        }

        /// <summary>
        /// Raises ClearAds with null sender and args, reaching the Clear handler of every instance
        /// still subscribed.
        /// </summary>
        public static void ClearAd()
        {
            ClearAds?.Invoke(null, null);
        }

        /// <summary>
        /// Reruns validation with null arguments. For every placement except Payment, the gate is
        /// closed first, so the service id set inside does not fetch the ad. A Payment container
        /// keeps its gate as it was and may fetch. The gate is open afterwards in every case.
        /// </summary>
        private void Clear(object sender, EventArgs args)
        {
            if (AdPlacement != AdPlace.Payment)
                _loaded = false;

            AdvertisementValidation(null, null);
            _loaded = true;
        }

        /// <summary>
        /// Passes the validation result to the provider, then copies the context's service id,
        /// mapping 0 to null. A ClientService container unsubscribes after its first call, so later
        /// validations skip it, though Clear still calls this method directly.
        /// </summary>
        private void AdvertisementValidation(object sender, ValidationEventArgs args)
        {
            AdProvider.ChoosingOfAdByValidation(sender, args);
            CurrentServiceId = (_clientServiceContext.CurrentServiceID == 0) ? null : (int?)_clientServiceContext.CurrentServiceID;

            if (AdPlacement == AdPlace.ClientService)
                _requisitesValidator.AdvertisementValidation -= AdvertisementValidation;
        }
        #endregion

        #region Events

        /// <summary>
        /// An action runs only when there is an ad, its action type is not None, AdActionParams
        /// parses as an integer ("42" gives 42, "abc" logs an error) and IsActionEnabled is true.
        /// Each such click then tags the current item and logs an AdClicked event.
        /// </summary>
        private void OnBannerClick()
        {
            if (CurrentAd != null && CurrentAd.AdActionType != AdActionType.None)
            {
                int ID;
                if (!Int32.TryParse(CurrentAd.AdActionParams, out ID))
                {
                    cu.Error($"При кліку на рекламу з AdActionType {CurrentAd.AdActionType} не вдалося отримати id із значення <{CurrentAd.AdActionParams}>");
                }
                else if (!IsActionEnabled)
                {
                    cu.Error($"Для даної реклами ({CurrentAd.AdId}) кліки не дозволені.");
                }
                else
                {
                    switch (CurrentAd.AdActionType)
                    {
                        case AdActionType.Service:
                            _clientServiceContext.LoadService(ID, true, true, true);
                            break;

                        case AdActionType.Button:
                            var button = _serviceManager.GetButtonInfo(ID);
                            if (button == null)
                            {
                                cu.Error($"Не знайдено кнопку {ID}.");
                                // This break leaves only the switch. The tagging and event log
                                // below still run for a missing button, as they do for action
                                // types other than Service and Button.
                                break;
                            }
                            else
                            {
                                cu.Warn($"Клік на рекламу з AdActionType {CurrentAd.AdActionType}. Перехід на кнопку {ID}.");
                                _UIManager.OpenButtonViewWithGoToServices(button);
                            }
                            break;
                    }

                    _clientServiceManager.CurrentItem.PaymentSource = PaymentSource.Google;
                    // Campaign and term both carry the ad id, e.g. for AdId 7:
                    // utm_campaign=AdId=7&utm_term=7. The medium is the ad's placement as text.
                    _clientServiceManager.CurrentItem.UtmTags =
                        String.Format("utm_source=Dispatcher&utm_medium={0}&utm_campaign=AdId={1}&utm_term={2}", CurrentAd.AdPlace, CurrentAd.AdId, CurrentAd.AdId);
                    var adStat = new AdStat()
                    {
                        AdActionType = CurrentAd.AdActionType,
                        AdDataId = CurrentAd.AdDataId,
                        AdId = CurrentAd.AdId,
                        AdPlace = CurrentAd.AdPlace,
                        Date = DateTime.Now,
                        KioskId = _kioskId
                    };
                    // The statistic is stored as JSON text, with the local click time and the
                    // kiosk id parsed in the constructor.
                    _dbEventManager.AddToEventLog(Interfaces.Event.EventSource.Dispatcher, Interfaces.Event.EventCode.AdClicked, JsonConvert.SerializeObject(adStat));
                }
            }

            // Logged for any current ad, including clicks that were rejected or had no action.
            if (CurrentAd != null)
                cu.Warn($"Клік на рекламу з AdActionType {CurrentAd.AdActionType}");
        }
        #endregion

        /// <summary>
        /// On any other property change, CurrentServiceId is first copied from the client service
        /// context; then the ad is fetched again if the gate is open. &amp;&amp; binds tighter than
        /// ||, so a placement change always fetches. A service id change fetches only outside the
        /// ClientService and ClientServiceList placements. For example, a ClientService container
        /// keeps its ad when the id goes from 5 to 6, while a Payment one fetches a new ad.
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            AdPlace[] placeDefinedService = { AdPlace.ClientService, AdPlace.ClientServiceList };

            // Skipped when CurrentServiceId is the property that changed, or when the context is
            // not yet resolved.
            if (_clientServiceContext != null && args.Property != CurrentServiceIdProperty)
                CurrentServiceId = (_clientServiceContext.CurrentServiceID == 0) ? null : (int?)_clientServiceContext.CurrentServiceID;

            if (_loaded)
            {
                if (args.Property == AdPlacementProperty || args.Property == CurrentServiceIdProperty && !placeDefinedService.Contains(AdPlacement))
                {
                    // An Undefined placement never fetches, so the last ad and image stay in
                    // place.
                    if (AdPlacement != AdPlace.Undefined)
                    {
                        CurrentAd = AdProvider.Get(AdPlacement, CurrentServiceId);
                        UpdateBannerImage();
                    }
                }
            }
            base.OnPropertyUpdated(args);
        }

        #region Public methods

        /// <summary>
        /// Sets placement and service id with the gate closed, so neither set fetches in
        /// OnPropertyUpdated, then fetches once. Opening the gate at the end lets later changes
        /// fetch, including for containers with SetParametersManually.
        /// </summary>
        public void SetParams(AdPlace place, int? servId)
        {
            _loaded = false;
            AdPlacement = place;
            CurrentServiceId = servId;

            if (AdPlacement != AdPlace.Undefined)
            {
                CurrentAd = AdProvider.Get(AdPlacement, CurrentServiceId);
                UpdateBannerImage();
            }

            _loaded = true;
        }

        #endregion

        /// <summary>
        /// Loads the current ad's image from its local path through the cached repository. A null
        /// ad returns early and keeps the previous image. Any failure, such as a null Image or a
        /// path that is not a valid Uri, is logged and also leaves AdSource unchanged.
        /// </summary>
        private void UpdateBannerImage()
        {
            try
            {
                if (CurrentAd == null)
                    return;
                AdSource = CachedImageRepository.GetBitmapImage(new Uri(CurrentAd.Image.LocalPath));
            }
            catch (Exception ex)
            {
                cu.Error(ex.Message, ex);
            }
        }
    }
}
