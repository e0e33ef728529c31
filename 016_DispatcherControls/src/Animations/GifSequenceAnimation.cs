/*
 * Plays an animation made of separate PNG frames named frameNN.png under FramePath, swapping them
 * into Source on a System.Timers.Timer. Each tick is marshalled to the UI dispatcher, where
 * UpdateFrame shows the current frame from a small cache, advances the index modulo FrameCount and
 * reloads the cache window when the next frame is missing. IsPlayed starts and stops the timer,
 * FPS changes its interval, and changes to FramePath, FrameCount or PreloadFrameCount restart from
 * frame 0. Unloading disposes the timer and clears the cache; a later Loaded rebuilds both.
 */
using log4net;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Interfaces.UI;
using Timer = System.Timers.Timer;
using Utilities;
using Dispatcher.Controls.Base;
using System.Collections.Generic;

namespace Dispatcher.Controls.Animations
{
	public class GifSequenceAnimation : BaseControl
	{
		private static readonly ILog Logger = LogManager.GetLogger("GifSequenceAnimation");
		
		private static IUIManager _uiManager;
		protected static IUIManager UiManager => _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>());

		static GifSequenceAnimation()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GifSequenceAnimation), new FrameworkPropertyMetadata(typeof(GifSequenceAnimation)));
		}

		public GifSequenceAnimation()
		{
			// The Unloaded handler removes itself and Loaded adds it back, so each load and unload
			// stays paired; Loaded stays subscribed for the control's lifetime.
			Unloaded += GifSequenceAnimation_Unloaded;
			Loaded += GifSequenceAnimation_Loaded;
			// The timer is created here, using the FPS value at construction (default 8,
			// which gives 125 ms), and again when the control is loaded after an unload.
			// Later FPS changes go through SetFps.
			InitializeTimer();
		}
		#region DependencyProperty

		public static readonly DependencyProperty FramePathProperty =
			DependencyProperty.Register("FramePath", typeof(string), typeof(GifSequenceAnimation),
				new PropertyMetadata(string.Empty, OnFramePathChanged));

		public string FramePath
		{
			get => (string)GetValue(FramePathProperty);
			set => SetValue(FramePathProperty, value);
		}

		public static readonly DependencyProperty FrameCountProperty =
			DependencyProperty.Register("FrameCount", typeof(int), typeof(GifSequenceAnimation),
				new PropertyMetadata(60, OnFramePathChanged));

		public int FrameCount
		{
			get => (int)GetValue(FrameCountProperty);
			set => SetValue(FrameCountProperty, value);
		}

		public static readonly DependencyProperty FpsProperty =
			DependencyProperty.Register("FPS", typeof(int), typeof(GifSequenceAnimation),
				new PropertyMetadata(8, OnFpsChanged));

		public int FPS
		{
			get => (int)GetValue(FpsProperty);
			set => SetValue(FpsProperty, value);
		}

		public static readonly DependencyProperty PreloadFrameCountProperty =
			DependencyProperty.Register("PreloadFrameCount", typeof(int), typeof(GifSequenceAnimation),
				new PropertyMetadata(10, OnFramePathChanged));

		public int PreloadFrameCount
		{
			get => (int)GetValue(PreloadFrameCountProperty);
			set => SetValue(PreloadFrameCountProperty, value);
		}

		public static readonly DependencyProperty IsPlayedProperty =
			DependencyProperty.Register("IsPlayed", typeof(bool), typeof(GifSequenceAnimation),
				new PropertyMetadata(false, OnIsPlayedChanged));

		public bool IsPlayed
		{
			get => (bool)GetValue(IsPlayedProperty);
			set => SetValue(IsPlayedProperty, value);
		}

		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register("Source", typeof(ImageSource), typeof(GifSequenceAnimation),
				new PropertyMetadata(null, PropertyChangedCallback));

		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public static readonly DependencyProperty StaticImageSourceProperty =
			DependencyProperty.Register("StaticImageSource", typeof(ImageSource), typeof(GifSequenceAnimation),
				new PropertyMetadata(default(ImageSource), PropertyChangedCallback));

		public ImageSource StaticImageSource
		{
			get => (ImageSource)GetValue(StaticImageSourceProperty);
			set => SetValue(StaticImageSourceProperty, value);
		}

		public static readonly DependencyProperty UseStaticImageToPauseProperty =
			DependencyProperty.Register("UseStaticImageToPause", typeof(bool), typeof(GifSequenceAnimation),
				new PropertyMetadata(default(bool), PropertyChangedCallback));

		public bool UseStaticImageToPause
		{
			get => (bool)GetValue(UseStaticImageToPauseProperty);
			set => SetValue(UseStaticImageToPauseProperty, value);

		}

		#endregion

		#region Property

		/// <summary>
		/// Keyed by frame index; holds only the current preload window, since every preload clears
		/// it first.
		/// </summary>
		private Dictionary<int, BitmapImage> frameCache = new();
		private int currentFrameIndex = 0;
		/// <summary>
		/// Null between Unloaded and the next Loaded, which is why StartAnimation, StopAnimation
		/// and SetFps check it.
		/// </summary>
		private Timer animationTimer;

		#endregion

		#region Handlers

		public override void OnApplyTemplate()
		{
			if (GetTemplateChild("PART_GIF") is Image gifImage)
			{
				if (!UiManager.IsAnimationsEnabled)
				{
					gifImage.Visibility = Visibility.Collapsed;
				}
			}

			if (GetTemplateChild("PART_STATIC_IMAGE") is Image staticImage)
			{
				if (!UiManager.IsAnimationsEnabled)
				{
					staticImage.Visibility = Visibility.Visible;
				}
			}
			base.OnApplyTemplate();
		}

		private static void OnFramePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is GifSequenceAnimation gif)
			{
				// Frames are loaded from the old index before the reset; if frame 0 falls outside
				// that window, UpdateFrame reloads from 0 and also sets IsPlayed to false.
				gif.PreloadFrames(gif.currentFrameIndex);
				gif.currentFrameIndex = 0;
				gif.UpdateFrame();
			}
			PropertyChangedCallback(d, e);
		}

		private static void OnFpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is GifSequenceAnimation gif)
			{
				gif.SetFps((int)e.NewValue);
			}
			PropertyChangedCallback(d, e);
		}

		private static void OnIsPlayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is GifSequenceAnimation gif)
			{
				if (UiManager.IsAnimationsEnabled && gif.IsPlayed)
				{
					gif.StartAnimation();   // Start animation
				}
				else
				{
					gif.StopAnimation();  //Pause animation			
					if (gif.UseStaticImageToPause)
					{
						// UpdateFrame shows frame 0 and then moves the index to 1, so a later
						// resume continues from the second frame.
						gif.currentFrameIndex = 0;
						gif.UpdateFrame();
					}
				}
			}
			PropertyChangedCallback(d, e);
		}

		private void GifSequenceAnimation_Unloaded(object sender, RoutedEventArgs e)
		{
			Unloaded -= GifSequenceAnimation_Unloaded;
			animationTimer.Elapsed -= OnAnimationTick;
			StopAnimation();
			frameCache.Clear();
			animationTimer.Dispose();
			animationTimer = null;
		}

		private void GifSequenceAnimation_Loaded(object sender, RoutedEventArgs e)
		{
			// The constructor already built a timer, so the first Loaded only returns; the rest
			// runs when the control comes back after an Unloaded.
			if (animationTimer != null)
			{
				return;
			}
			Unloaded += GifSequenceAnimation_Unloaded;
			InitializeTimer();
			PreloadFrames(currentFrameIndex);
			if (UiManager.IsAnimationsEnabled && IsPlayed)
			{
				StartAnimation();
			}
		}

		private void PreloadFrames(int startFrameIndex)
		{
			try
			{
				frameCache.Clear();
				// Loads PreloadFrameCount consecutive frames, wrapping around: with FrameCount 60,
				// PreloadFrameCount 10 and a start of 55 it caches 55–59 then 0–4. ContainsKey
				// skips repeats when the window is longer than the sequence.
				for (var i = 0; i < PreloadFrameCount; i++)
				{
					var frameIndex = (startFrameIndex + i) % FrameCount;
					if (!frameCache.ContainsKey(frameIndex))
					{
						// Indices below 10 get a leading zero: 5 becomes frame05.png, 12 stays
						// frame12.png. FramePath must form an absolute URI, or the Uri constructor
						// throws and the catch below runs.
						var uri = new Uri($"{FramePath}/frame{(frameIndex <= 9 ? "0" : string.Empty)}{frameIndex}.png", UriKind.Absolute);
						frameCache[frameIndex] = new BitmapImage(uri);
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Error("Помилка під час завантаження зображень.", exception);
				// Stops playback and leaves the cache empty; the next UpdateFrame tries to load
				// again and, if that also fails, switches to the static image.
				IsPlayed = false;
				frameCache.Clear();
			}
		}

		#endregion
		#region Timer

		private void InitializeTimer()
		{
			// Calculate interval based on FPS
			var interval = 1000 / FPS;
			// With integer division 8 FPS gives 125 ms and 30 FPS gives 33 ms.
			animationTimer = new Timer(interval);
			animationTimer.Elapsed += OnAnimationTick;
		}

		public void StartAnimation()
		{
			if (animationTimer != null && !animationTimer.Enabled)
			{
				animationTimer.Start();
			}
		}

		public void StopAnimation()
		{
			if (animationTimer != null && animationTimer.Enabled)
			{
				animationTimer.Stop();
			}
		}

		private void SetFps(int newFps)
		{
			var interval = 1000 / newFps;
			if (animationTimer != null)
			{
				// The timer is stopped while the interval changes and restarted only if it was
				// running; with no timer, InitializeTimer reads the new FPS on the next load.
				var wasRunning = animationTimer.Enabled;
				animationTimer.Stop();
				animationTimer.Interval = interval;
				if (wasRunning)
				{
					animationTimer.Start();
				}
			}
		}

		private void OnAnimationTick(object sender, ElapsedEventArgs e)
		{
			// Elapsed fires on a thread-pool thread, so the frame change is queued on the
			// control's dispatcher, where Source and the cache may be touched.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
			new Action(() =>
			{
				UpdateFrame();
			}));
		}

		private void UpdateFrame()
		{
			// During normal play the previous tick already loaded the window starting at this
			// index, so a miss means the index was moved elsewhere or a load failed; playback
			// stops after the reload.
			if (!frameCache.ContainsKey(currentFrameIndex))
			{
				PreloadFrames(currentFrameIndex);
				IsPlayed = false;
			}
			if (!frameCache.TryGetValue(currentFrameIndex, out var frame))
			{
				Logger.Error("Наступний кадр відсутній.");
				IsPlayed = false;
				EnableStaticImage();
				return;
			}

			Source = frame;
			// Переключение на следующий кадр
			currentFrameIndex = (currentFrameIndex + 1) % FrameCount;
			// Loads a new window starting at the next frame once playback steps past the cached
			// range, for example after frame 4 when 55–4 was loaded.
			if (!frameCache.ContainsKey(currentFrameIndex))
			{
				PreloadFrames(currentFrameIndex);
			}
		}

		private void EnableStaticImage()
		{
			if (GetTemplateChild("PART_GIF") is Image gifImage)
			{
				gifImage.Visibility = Visibility.Collapsed;
			}

			if (GetTemplateChild("PART_STATIC_IMAGE") is Image staticImage)
			{
				staticImage.Visibility = Visibility.Visible;
			}
		}

		#endregion
	}
}
