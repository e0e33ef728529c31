namespace Dispatcher.Controls.Primitive
{
	/// <summary>
	/// Mobile operator whose icon is shown beside a phone number (the operators of
	/// Utilities.OperatorCodesHelper); None shows no icon.
	/// </summary>
	public enum OperatorIcon
	{
		None,
		Lifcell,
		Vodafone,
		Minevik,
		PeopleNet,
		Intertelecom,
		ThreeMob
	}
}
