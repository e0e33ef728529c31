namespace Interfaces
{
	/// <summary>
	/// A struct, so copies are independent; the default value has Result false.
	/// </summary>
	public struct EncashResult
	{
		public bool Result { get; set; }

		public string Comment { get; set; }

		public bool HasNoConnection { get; set; }
	}
}
