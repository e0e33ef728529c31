namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// What a communal button does: Rest pays the rest to its utility, Add opens the choice of
	/// another service.
	/// </summary>
	public enum CommunalButtonType
	{
		Rest,
		Add
	}
}
