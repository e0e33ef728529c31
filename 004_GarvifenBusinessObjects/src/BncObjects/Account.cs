/*
 * Carries one account's identifier, name, currency, amount, percent amount and period, all held as
 * unparsed strings.
 */
namespace Garvifen.BusinessObjects.BncObjects
{
	public struct Account
	{
		public string ID { get; set; }

		public string Name { get; set; }

		public string Currency { get; set; }

		public string Amount { get; set; }

		public string PercentAmount { get; set; }

		public string Period { get; set; }
	}
}
