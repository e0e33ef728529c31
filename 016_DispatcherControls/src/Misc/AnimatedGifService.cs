using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Dispatcher.Controls.Misc
{
	/// <summary>
	/// Image that shows the GIF named by GifResource (a path in the skin's resources, e.g.
	/// "Images/Loading/finish-white.gif"); Provider is the skin's GIF provider resource, kept for its style.
	/// </summary>
	public class AnimatedGifService : Image
	{
		public static readonly DependencyProperty GifResourceProperty =
			DependencyProperty.Register("GifResource", typeof(string), typeof(AnimatedGifService), new PropertyMetadata(default(string), OnGifResourceChanged));

		public static readonly DependencyProperty ProviderProperty =
			DependencyProperty.Register("Provider", typeof(object), typeof(AnimatedGifService), new PropertyMetadata(default(object)));

		public string GifResource
		{
			get { return (string)GetValue(GifResourceProperty); }
			set { SetValue(GifResourceProperty, value); }
		}

		public object Provider
		{
			get { return GetValue(ProviderProperty); }
			set { SetValue(ProviderProperty, value); }
		}

		private static void OnGifResourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var path = e.NewValue as string;
			((AnimatedGifService)d).Source = string.IsNullOrEmpty(path) ? null : new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
		}
	}
}
