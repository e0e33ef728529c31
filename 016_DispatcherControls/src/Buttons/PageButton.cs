using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Navigation button of the pages (Back, Next, Main menu...). Its look comes from the skin's
	/// style for this type; UseResourcesForForegroundSelectorsDisabled and AllowTap are read by
	/// that style.
	/// </summary>
	public class PageButton : BaseButton
	{
		public static readonly DependencyProperty UseResourcesForForegroundSelectorsDisabledProperty =
			DependencyProperty.Register("UseResourcesForForegroundSelectorsDisabled", typeof(bool), typeof(PageButton),
				new PropertyMetadata(true, PropertyChangedCallback));

		public static readonly DependencyProperty AllowTapProperty =
			DependencyProperty.Register("AllowTap", typeof(bool), typeof(PageButton),
				new PropertyMetadata(true, PropertyChangedCallback));

		public static readonly DependencyProperty UseResourcesProperty =
			DependencyProperty.Register("UseResources", typeof(bool), typeof(PageButton), new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty LoadColorProperty =
			DependencyProperty.Register("LoadColor", typeof(string), typeof(PageButton), new PropertyMetadata(default(string), PropertyChangedCallback));

		static PageButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PageButton), new FrameworkPropertyMetadata(typeof(PageButton)));
		}

		public bool UseResourcesForForegroundSelectorsDisabled
		{
			get { return (bool)GetValue(UseResourcesForForegroundSelectorsDisabledProperty); }
			set { SetValue(UseResourcesForForegroundSelectorsDisabledProperty, value); }
		}

		/// <summary>Read by the skin's style: the button takes its colours from the resources named by LoadColor ("Yes", "Green", "Red"...).</summary>
		public bool UseResources
		{
			get { return (bool)GetValue(UseResourcesProperty); }
			set { SetValue(UseResourcesProperty, value); }
		}

		public string LoadColor
		{
			get { return (string)GetValue(LoadColorProperty); }
			set { SetValue(LoadColorProperty, value); }
		}

		public bool AllowTap
		{
			get { return (bool)GetValue(AllowTapProperty); }
			set { SetValue(AllowTapProperty, value); }
		}
	}
}
