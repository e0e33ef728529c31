/*
 * Carries limits for a linked IBAN: whether to show them, the city id status, quarterly and daily
 * amounts, a daily count, phone, IBAN and whether it may be changed.
 */
using Garvifen.BusinessObjects.CityId;

namespace Garvifen.BusinessObjects.MoneyTransfer.Iban
{
    public class LinkedIbanLimitsData
    {
        public bool ShowLimits { get; set; }

        public CityIdStatus CityIdStatus { get; set; }

        public decimal AmountPerQuarter { get; set; }

        public decimal AvailableAmountPerQuarter { get; set; }

        public decimal AmountPerDay { get; set; }

        public decimal CountPerDay { get; set; }

        public string Phone { get; set; }

        public string IBAN { get; set; }

        public bool AllowChangeIban { get; set; }
    }
}
