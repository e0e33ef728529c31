/*
 * Serves ads to kiosk screens through an AdCarousel built from the ad manager's list, or from an
 * empty list when the kiosk property disables ads. The carousel is rebuilt whenever the manager
 * raises UpdatedAds. Tags come from an "ad_tags" validation variable and are cleared when the
 * current service changes. Each ad served by Get has its statistic logged and its display count
 * decremented on a thread-pool thread, and WaitTillNextStatisticUpdate blocks until that work
 * signals.
 */
using System;
using System.Linq;
using System.Threading;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using Interfaces;
using Utilities;

namespace Repositories
{
    public class AdProvider : IAdProvider
    {
        /// <summary>
        /// Set and then Reset at once in ChangeDisplayAmountOfAd, pulsing threads blocked in
        /// WaitTillNextStatisticUpdate.
        /// </summary>
        private readonly ManualResetEvent _statisticChangeCompletedEvent = new ManualResetEvent(false);
        protected IClientServiceManager ClientServiceManager => _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());
        private readonly int _kioskId;
        private AdCarousel _queue;
        private System.Collections.Generic.List<TerminalAd> _ads;
        private readonly IDbAdManager _bannerProvider;
        private readonly IDBEventManager _dbEventManager;
        private IClientServiceManager _clientServiceManager;
        private readonly bool _adEnabled;
        private string _lastTags;
        /// <summary>
        /// -1 stands for "no service"; a ServiceId of 0 is stored as -1 too.
        /// </summary>
        private int lastServiceId = -1;

        public AdData LastAd { get; set; }
        /// <summary>
        /// Compares the stored id with the client service manager's current item, cast to
        /// IClientServiceConvertible.
        /// </summary>
        private bool IsNewService => lastServiceId != ((IClientServiceConvertible)ClientServiceManager.CurrentItem).ServiceId;

        public AdProvider(IDbAdManager bannerProvider, IDBKioskData dbKioskData, IDBEventManager dbEventManager)
        {
            _bannerProvider = bannerProvider;
            _dbEventManager = dbEventManager;
            _bannerProvider.UpdatedAds += UpdatedAds;
            // If the property is missing or not numeric, TryParse leaves _kioskId at 0 for the
            // statistics.
            int.TryParse(dbKioskData.GetKioskProperty(KioskPropertyKeys.KioskId), out _kioskId);
            // Only the exact string "1" enables ads.
            _adEnabled = dbKioskData.GetKioskProperty(KioskPropertyKeys.IsAdEnabled) == "1";
            _ads = _adEnabled ? bannerProvider.Ads : new System.Collections.Generic.List<TerminalAd>();
            _queue = new AdCarousel(_ads);
        }

        /// <summary>
        /// Clearing _lastTags lets the next ad_tags value apply even if unchanged, since the new
        /// carousel starts with no tags.
        /// </summary>
        public void UpdatedAds(object sender, EventArgs args)
        {
            _ads = _adEnabled ? _bannerProvider.Ads : new System.Collections.Generic.List<TerminalAd>();
            _queue = new AdCarousel(_ads);
            _lastTags = string.Empty;
        }

        /// <summary>
        /// For example, "sale;new; ;" splits to "sale", "new", " ", and the blank entry is filtered
        /// out. When ads are enabled and the service has changed, lastServiceId is updated first,
        /// so the block below does not wipe the tags just set.
        /// </summary>
        public void ChoosingOfAdByValidation(object sender, ValidationEventArgs args)
        {
            var tagsVariable = args?.Vars?.FirstOrDefault(x => x.Name == "ad_tags")?.Value?.ToString();
            if (!string.IsNullOrEmpty(tagsVariable) && _lastTags != tagsVariable)
            {
                var adTags = tagsVariable.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                var tags = adTags.Where(x => x != " ")?.ToList() ?? new System.Collections.Generic.List<string>();
                _queue.Tags = tags;
                if (_adEnabled && IsNewService)
                {
                    lastServiceId = ((IClientServiceConvertible)ClientServiceManager.CurrentItem).ServiceId == default(int) ? -1 : ((IClientServiceConvertible)ClientServiceManager.CurrentItem).ServiceId;
                }
                _lastTags = tagsVariable;
            }
            // A service change without fresh tags, or with ads disabled, resets tags to empty.
            if (IsNewService)
            {
                _queue.Tags = new System.Collections.Generic.List<string>();
                lastServiceId = ((IClientServiceConvertible)ClientServiceManager.CurrentItem).ServiceId == default(int) ? -1 : ((IClientServiceConvertible)ClientServiceManager.CurrentItem).ServiceId;
                _lastTags = string.Empty;
            }
        }

        public AdData Get(AdPlace place, int? serviceId = null)
        {
            var selectedAd = _queue.TakeFor(place, serviceId);

            if (selectedAd == null)
                return null;

            // Runs in the background, so Get returns before the database writes finish.
            ThreadPool.QueueUserWorkItem(o => { ChangeDisplayAmountOfAd(selectedAd); });

            // Only this placement is remembered for GetLastAd.
            if (place == AdPlace.OP223_PayInfo)
                LastAd = selectedAd;

            return selectedAd;
        }

        public bool ContainsAdFor(AdPlace place, int? serviceId)
        {
            return _queue.ContainsAd(place, serviceId);
        }

        public AdData GetLastAd()
        {
            return LastAd;
        }

        public void WaitTillNextStatisticUpdate()
        {
            _statisticChangeCompletedEvent.WaitOne();
        }

        void ChangeDisplayAmountOfAd(AdData selectedAd)
        {
            var statObj = new AdStat
            {
                AdActionType = AdActionType.Add,
                AdDataId = selectedAd.AdDataId,
                AdId = selectedAd.AdId,
                AdPlace = selectedAd.AdPlace,
                Date = DateTime.Now,
                KioskId = _kioskId
            };

            // Looks the ad up in the manager's current list. If it is gone, nothing is logged and
            // the event is not signalled.
            var banner = _bannerProvider.Ads.FirstOrDefault(d => d.AdId == selectedAd.AdId);

            if (banner == null) return;
            _queue.ChangeDisplayAmountOfAd(banner);
            _bannerProvider.DecrementDisplayAmountOfAd(selectedAd.AdId);

            // Logs the statistic as JSON under the ad event source.
            _dbEventManager.AddToEventLog(EventSource.Ad, EventCode.AdHasBeenFound, JsonConvert.SerializeObject(statObj));

            _statisticChangeCompletedEvent.Set();
            _statisticChangeCompletedEvent.Reset();
        }
    }
}
