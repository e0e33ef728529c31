using System;
using System.Collections.Generic;

namespace Interfaces.DB
{
    public interface IDbAdManager
    {
        List<Garvifen.BusinessObjects.Ad.TerminalAd> Ads { get; }

        void DeactivateAllAds();

        void DecrementDisplayAmountOfAd(int adId);

        void UpdateAds(IList<Garvifen.BusinessObjects.Ad.TerminalAd> ads);

        /// <summary>
        /// A plain EventHandler that carries no ad data, so listeners must read Ads themselves.
        /// </summary>
        event EventHandler UpdatedAds;
    }
}
