/*
 * Shows an animated GIF through the WpfAnimatedGif ImageBehavior on the template part PART_GIF,
 * with PART_STATIC_IMAGE as a still alternative. The shared UI manager's IsAnimationsEnabled flag
 * is checked at two points. When the template is applied, it sets auto-start and decides which
 * image is visible. At run time, IsPlayed changes are ignored while the flag is off. Playback
 * otherwise follows IsPlayed through the animation controller, and a pause can rewind to the first
 * frame when UseStaticImageToPause is set.
 */
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Dispatcher.Controls.Base;
using Utilities;
using WpfAnimatedGif;
using Interfaces.UI;

namespace Dispatcher.Controls.Animations
{
	public class GifAnimations : BaseControl
	{
		private static IUIManager _uiManager;
		/// <summary>
		/// Resolved on first use and cached in a static field, so every GifAnimations instance
		/// shares one manager.
		/// </summary>
		protected static IUIManager UiManager => _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>());

		static GifAnimations()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GifAnimations), new FrameworkPropertyMetadata(typeof(GifAnimations)));
		}

		#region Dependency Properties

		public static readonly DependencyProperty IsPlayedProperty =
			DependencyProperty.Register("IsPlayed", typeof(bool), typeof(GifAnimations),
			new PropertyMetadata(default(bool), PropertyChangedCallback));

		public bool IsPlayed
		{
			get => (bool)GetValue(IsPlayedProperty);
			set => SetValue(IsPlayedProperty, value);
		}

		public static readonly DependencyProperty UseStaticImageToPauseProperty =
			DependencyProperty.Register("UseStaticImageToPause", typeof(bool), typeof(GifAnimations),
			new PropertyMetadata(default(bool), PropertyChangedCallback));

		public bool UseStaticImageToPause
		{
			get => (bool)GetValue(UseStaticImageToPauseProperty);
			set => SetValue(UseStaticImageToPauseProperty, value);
		}

		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register("Source", typeof(ImageSource), typeof(GifAnimations),
				new PropertyMetadata(default(ImageSource), PropertyChangedCallback));

		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public static readonly DependencyProperty StaticImageSourceProperty =
			DependencyProperty.Register("StaticImageSource", typeof(ImageSource), typeof(GifAnimations),
				new PropertyMetadata(default(ImageSource), PropertyChangedCallback));

		public ImageSource StaticImageSource
		{
			get => (ImageSource)GetValue(StaticImageSourceProperty);
			set => SetValue(StaticImageSourceProperty, value);
		}

		#endregion

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			// Only IsPlayed drives playback here; other property changes get no handling in this
			// override.
			if (args.Property.Name == "IsPlayed")
			{
				if (UiManager.IsAnimationsEnabled)
				{
					UpdateGif();
				}
			}

			base.OnPropertyUpdated(args);
		}

		private void UpdateGif()
		{
			// Nothing happens until the template is applied and the GIF has finished loading, so
			// an IsPlayed change made before then has no effect here.
			if (GetTemplateChild("PART_GIF") is Image image && ImageBehavior.GetIsAnimationLoaded(image))
			{
				var controller = ImageBehavior.GetAnimationController(image);

				if (IsPlayed)
				{
					controller?.Play();  // Start animation
				}
				else 
				{
					controller?.Pause();  //Pause animation
					if (UseStaticImageToPause)
					{
						// Rewinding after the pause leaves the first frame showing as the still
						// picture.
						controller?.GotoFrame(0);
					}
				}
			}
		}

		public override void OnApplyTemplate()
		{
			if (GetTemplateChild("PART_GIF") is Image gifImage)
			{
				// With animations off the GIF never starts on its own and, just below, is hidden
				// in favour of the static image.
				ImageBehavior.SetAutoStart(gifImage, UiManager.IsAnimationsEnabled);
				
				if (!UiManager.IsAnimationsEnabled)
				{
					gifImage.Visibility = Visibility.Collapsed;
				}
			}

			if (GetTemplateChild("PART_STATIC_IMAGE") is Image staticImage && !UiManager.IsAnimationsEnabled)
			{
				staticImage.Visibility = Visibility.Visible;
			}

			base.OnApplyTemplate();
		}
	}
}
