/*
 * Groups accounts of one type under a name with column headers; ToString shows only the name.
 */
namespace Garvifen.BusinessObjects.BncObjects
{
	public struct AccountInfo
	{
		public string Name { get; set; }
		public string[] Headers { get; set; }
		public Account[] Accounts { get; set; }
		public AccountType Type { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
