namespace Dispatcher.Controls.Inputs.Validation
{
	/// <summary>
	/// Who decides that an input is complete: Internal - the input itself, from its masks;
	/// External - the page, which sets IsComplete.
	/// </summary>
	public enum ValidationType
	{
		Internal,
		External
	}
}
