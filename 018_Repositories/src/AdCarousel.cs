/*
 * Keeps a rotating queue of ad items, one entry per AdData of each TerminalAd, and picks an item
 * for a placement and an optional service. Each lookup first prunes entries whose parent ad has no
 * showings left or lies outside its date range. It then tries entries matching Tags when Tags is
 * non-empty, and falls back to untagged entries. TakeFor moves the picked entry to the tail, so
 * repeated calls cycle through matching entries, while ContainsAd runs the same searches without
 * reordering.
 */
using Garvifen.BusinessObjects.Ad;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Repositories
{
    public class AdCarousel
    {
        /// <summary>
        /// The list order is the rotation order. A linked list lets a picked entry be removed and
        /// appended cheaply.
        /// </summary>
        LinkedList<AdDataInternal> AdDataQueue { get; set; } = new LinkedList<AdDataInternal>();

        /// <summary>
        /// When null or empty, the tag search is skipped and only untagged ads can be picked.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Flattens the ads in order, so ad A with data [a1, a2] and ad B with [b1] give the queue
        /// a1, a2, b1.
        /// </summary>
        public AdCarousel(List<TerminalAd> ads)
        {
            ads.ForEach(x =>
              {
                  x.Data.ForEach(d =>
                    {
                        AdDataQueue.AddLast(new AdDataInternal(d, x));
                    });
              });
        }

        public bool ContainsAd(AdPlace place, int? serviceId)
        {
            Remove();
            TerminalAd selectedAd;
            // Mirrors TakeFor's order, tagged first and then untagged, but leaves the queue order
            // unchanged.
            return (Tags != null && Tags.Any() && SearchForTags(place, serviceId, out selectedAd, AdDataQueue) != null) || SearchFor(place, serviceId, out selectedAd, AdDataQueue) != null;
        }

        public AdData TakeFor(AdPlace place, int? serviceId)
        {
            Remove();
            AdDataInternal adData = SearchAdDataInQueueTags(place, serviceId);
            if (adData != null)
                return adData.Ad;

            // Reached only when no tagged entry matched.
            adData = SearchAdDataInQueue(place, serviceId);
            return adData?.Ad;
        }

        public void ChangeDisplayAmountOfAd(TerminalAd terminalAd)
        {
            // Entries built from the same TerminalAd hold that same object, so decrementing
            // through the first match lowers the count for all of its data items.
            var ad = AdDataQueue.FirstOrDefault(x => x.TAdId == terminalAd.AdId);
            if (ad != null)
                ad.TAd.NumberOfShowing--;
        }

        AdDataInternal SearchAdDataInQueue(AdPlace place, int? serviceId)
        {
            AdDataInternal foundAd = SearchFor(place, serviceId, out var _, AdDataQueue);

            if (foundAd != null)
                MoveToEnd(foundAd, AdDataQueue);

            return foundAd;
        }

        AdDataInternal SearchAdDataInQueueTags(AdPlace place, int? serviceId)
        {
            AdDataInternal foundAd = null;
            if (Tags != null && Tags.Any())
            {
                foundAd = SearchForTags(place, serviceId, out var _, AdDataQueue);
                if (foundAd != null)
                    MoveToEnd(foundAd, AdDataQueue);
            }
            return foundAd;
        }

        /// <summary>
        /// Keeps entries that share at least one tag with Tags and do not list serviceId among
        /// their excluded services. Among those, an ad bound to serviceId wins over a
        /// service-neutral ad (empty Services). Ads bound only to other services are never
        /// returned.
        /// </summary>
        private AdDataInternal SearchForTags(AdPlace place, int? serviceId, out TerminalAd selectedAd, ICollection<AdDataInternal> queue)
        {
            AdDataInternal searchedAd = null;
            selectedAd = null;
            var filteredQueue = queue.Where(x =>
                    (!Tags.Any() || x.TAd.TagsList != null && x.TAd.TagsList.Any() && Tags.Any(tag => !string.IsNullOrEmpty(x.TAd.Tags) && x.TAd.TagsList.Contains(tag))) &&
                    (!serviceId.HasValue || !x.TAd.ExceptableServices.Contains(serviceId.Value)));
            if (serviceId.HasValue)
            {
                searchedAd = filteredQueue?.FirstOrDefault(x => x.TAd.Services.Any(y => y == serviceId.Value) && x.Ad.AdPlace == place);
                if (searchedAd != null)
                {
                    selectedAd = searchedAd.TAd;
                    return searchedAd;
                }
            }

            searchedAd = filteredQueue?.FirstOrDefault(x => !x.TAd.Services.Any() && x.Ad.AdPlace == place);
            if (searchedAd != null)
            {
                selectedAd = searchedAd.TAd;
                return searchedAd;
            }

            return null;
        }

        /// <summary>
        /// Considers only ads without tags, using the same preference: first an ad bound to
        /// serviceId and not excluding it, then an ad with no services.
        /// </summary>
        private AdDataInternal SearchFor(AdPlace place, int? serviceId, out TerminalAd selectedAd, ICollection<AdDataInternal> queue)
        {
            AdDataInternal searchedAd = null;
            selectedAd = null;

            if (serviceId.HasValue)
            {
                searchedAd = queue?.FirstOrDefault(x => !x.TAd.TagsList.Any() && x.TAd.Services.Any(y => y == serviceId.Value) && !x.TAd.ExceptableServices.Contains(serviceId.Value) && x.Ad.AdPlace == place);

                if (searchedAd != null)
                {
                    selectedAd = searchedAd.TAd;
                    return searchedAd;
                }
            }

            searchedAd = queue?.FirstOrDefault(x => !x.TAd.TagsList.Any() && !x.TAd.Services.Any() && (!serviceId.HasValue || !x.TAd.ExceptableServices.Contains(serviceId.Value)) && x.Ad.AdPlace == place);

            if (searchedAd != null)
            {
                selectedAd = searchedAd.TAd;
                return searchedAd;
            }

            return null;
        }

        /// <summary>
        /// Drops entries whose ad is exhausted, not yet started or already ended, compared against
        /// local time, so later searches never see them.
        /// </summary>
        void Remove()
        {
            AdDataQueue.RemoveWhere(x => x.TAd.NumberOfShowing <= 0 || x.TAd.DateFrom > DateTime.Now || x.TAd.DateTo < DateTime.Now);
        }

        /// <summary>
        /// LinkedList.Remove drops the first node equal to adData, found by reference here. Taking
        /// a1 from a1, a2, b1 leaves a2, b1, a1.
        /// </summary>
        static void MoveToEnd(AdDataInternal adData, LinkedList<AdDataInternal> queue)
        {
            queue.Remove(adData);
            queue.AddLast(adData);
        }

        /// <summary>
        /// Pairs one data item with its parent ad, so searches can filter on the parent's tags,
        /// services and counters.
        /// </summary>
        class AdDataInternal
        {
            public AdDataInternal(AdData ad, TerminalAd tAd)
            {
                Ad = ad;
                TAd = tAd;
            }

            public AdData Ad { get; set; }
            public TerminalAd TAd { get; set; }

            public int AdId => Ad.AdDataId;
            public int TAdId => TAd.AdId;
        }
    }
}
