namespace Dispatcher.Controls.Lottery.NumberSelector
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Field of numbers to pick from: each item (a number) is shown in its own Cell, whose checked
	/// state marks it as picked. The layout comes from the skin's style for this type.
	/// </summary>
	public class NumberSelector : ItemsControl
	{
		static NumberSelector()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberSelector), new FrameworkPropertyMetadata(typeof(NumberSelector)));
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new Cell();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is Cell;
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			if (element is Cell cell && item is int value)
			{
				cell.Value = value;
			}
		}
	}
}
