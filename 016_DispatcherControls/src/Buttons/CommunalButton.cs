using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Item of the "which utility gets the rest" choice: a utility's button (Rest), or the button
	/// that adds another service (Add, without a utility). The popup's template shows it and hands
	/// it to the popup's command.
	/// </summary>
	public class CommunalButton
	{
		public CommunalButton()
		{
		}

		public CommunalButton(CommunalUtility communalUtility)
		{
			CommunalUtility = communalUtility;
			ButtonType = CommunalButtonType.Rest;
		}

		public CommunalUtility CommunalUtility { get; }

		public CommunalButtonType ButtonType { get; set; }
	}
}
