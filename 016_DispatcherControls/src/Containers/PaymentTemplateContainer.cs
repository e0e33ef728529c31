using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Controls.Base;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Containers
{
	/// <summary>
	/// Holds the inputs of a payment template; it is complete when every input inside it is.
	/// </summary>
	public class PaymentTemplateContainer : BaseContentControl
	{
		static PaymentTemplateContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PaymentTemplateContainer), new FrameworkPropertyMetadata(typeof(PaymentTemplateContainer)));
		}

		public bool IsComplete
		{
			get { return GetInputs(this).All(input => input.IsComplete); }
		}

		private static IEnumerable<IBaseInput> GetInputs(DependencyObject parent)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
			{
				if (child is IBaseInput input)
				{
					yield return input;
				}
				foreach (var inner in GetInputs(child))
				{
					yield return inner;
				}
			}
		}
	}
}
