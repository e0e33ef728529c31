/*
 * BaseButton with its own default style key and one Direction property, defaulting to
 * SearchButtonDirection.Backward, that its style or click handling can read to tell search buttons
 * apart.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons.Search
{
	public class SearchButton : BaseButton
	{
		public static readonly DependencyProperty DirectionProperty =
			DependencyProperty.Register("Direction", typeof(SearchButtonDirection), typeof(SearchButton),
				new PropertyMetadata(SearchButtonDirection.Backward, PropertyChangedCallback));

		static SearchButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchButton),
				new FrameworkPropertyMetadata(typeof(SearchButton)));
		}

		public SearchButtonDirection Direction
		{
			get { return (SearchButtonDirection)GetValue(DirectionProperty); }
			set { SetValue(DirectionProperty, value); }
		}
	}
}
