using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// The "?" button of a list item: it asks for the item's details instead of choosing it.
	/// Its look comes from the skin's style for this type.
	/// </summary>
	public class QuestionButton : BaseButton
	{
		static QuestionButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(QuestionButton), new FrameworkPropertyMetadata(typeof(QuestionButton)));
		}
	}
}
