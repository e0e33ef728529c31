using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Containers
{
	/// <summary>
	/// Layer over the window's content while a popup is open. BlurBackground and
	/// UseInvertedBackground choose, in the skin's style for this type, a blurred or an inverted
	/// (light) shade.
	/// </summary>
	public class BlurredBackgroundContainer : BaseContentControl
	{
		public static readonly DependencyProperty BlurBackgroundProperty =
			DependencyProperty.Register("BlurBackground", typeof(bool), typeof(BlurredBackgroundContainer), new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty UseInvertedBackgroundProperty =
			DependencyProperty.Register("UseInvertedBackground", typeof(bool), typeof(BlurredBackgroundContainer), new PropertyMetadata(false, PropertyChangedCallback));

		static BlurredBackgroundContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BlurredBackgroundContainer), new FrameworkPropertyMetadata(typeof(BlurredBackgroundContainer)));
		}

		public bool BlurBackground
		{
			get { return (bool)GetValue(BlurBackgroundProperty); }
			set { SetValue(BlurBackgroundProperty, value); }
		}

		public bool UseInvertedBackground
		{
			get { return (bool)GetValue(UseInvertedBackgroundProperty); }
			set { SetValue(UseInvertedBackgroundProperty, value); }
		}
	}
}
