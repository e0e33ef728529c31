/*
 * A BaseButton with its own default style key and two appearance properties, CornerRadius and
 * ShadowBrush, for its style to use.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Buttons
{
	/// <summary>
	/// Кнопка для страницы верификации
	/// </summary>
	public class VerificationButton : BaseButton
	{
		/// <summary>
		/// The default new CornerRadius() is 0 on all four corners, so corners stay square until a
		/// value is set.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(VerificationButton),
				new PropertyMetadata(new CornerRadius(), PropertyChangedCallback));

		/// <summary>
		/// Typed as System.Windows.Media.Brush, with null until a value is set.
		/// </summary>
		public static readonly DependencyProperty ShadowBrushProperty =
			DependencyProperty.Register("ShadowBrush", typeof(System.Windows.Media.Brush), typeof(VerificationButton),
				new PropertyMetadata(null, PropertyChangedCallback));

		static VerificationButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(VerificationButton),
				new FrameworkPropertyMetadata(typeof(VerificationButton)));
		}

		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public System.Windows.Media.Brush ShadowBrush
		{
			get { return (System.Windows.Media.Brush)GetValue(ShadowBrushProperty); }
			set { SetValue(ShadowBrushProperty, value); }
		}
	}
}
