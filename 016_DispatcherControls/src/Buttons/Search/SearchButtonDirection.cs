namespace Dispatcher.Controls.Buttons.Search
{
	/// <summary>
	/// Which way a search button pages through the results.
	/// </summary>
	public enum SearchButtonDirection
	{
		Backward,
		Forward
	}
}
