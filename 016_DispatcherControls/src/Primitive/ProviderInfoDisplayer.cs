/*
 * A templated control that exposes a single Text string for its default style to show.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;

	using Base;

	using Interfaces.ClientService;

	using Utilities;

	public class ProviderInfoDisplayer : BaseControl
	{
		static ProviderInfoDisplayer()
		{
			// This is registered without metadata, so it defaults to null and has no change
			// callback, unlike the properties of the other BaseControl displayers.
			TextProperty = DependencyProperty.Register(
				"Text",
				typeof(string),
				typeof(ProviderInfoDisplayer)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(ProviderInfoDisplayer), 
				new FrameworkPropertyMetadata(typeof(ProviderInfoDisplayer)));
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty TextProperty;

	}
}
