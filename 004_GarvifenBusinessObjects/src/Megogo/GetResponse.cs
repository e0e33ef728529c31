/*
 * Plain response shapes: a success flag with message, a subscription record with its tariff, and
 * the tariff's price, names, id and try-and-buy flag. DateFinish and DateFinishString are separate
 * properties with no conversion between them here.
 */
using System;

namespace Garvifen.BusinessObjects.Megogo
{
    public class GetResponse
    {
        public bool Successful { get; set; }

        public string Message { get; set; }
    }

    public class GetSubscriptionsResponse
    {
        public string ServicePromoPhrase { get; set; }
        public string ServiceName { get; set; }
        public long DateFinish { get; set; }
        public string ServiceDescription { get; set; }
        public string ServiceId { get; set; }
        public DateTime DateFinishString { get; set; }
        public Tariff Tariff { get; set; }
    }

    public class Tariff
    {
        public decimal Price { get; set; }
        public string TariffPromoPhrase { get; set; }
        public string TariffName { get; set; }
        public int TariffId { get; set; }
        public bool TryAndBuy { get; set; }
    }
}
