// Stand-in for WpfAnimatedGif.ImageAnimationController (the WpfAnimatedGif library is not served
// here): Play, Pause and GotoFrame over the frames of a GIF, decoded with WPF's GifBitmapDecoder.
// Frames are shown whole, each for its GIF delay (100 ms when it has none).
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public class ImageAnimationController
    {
        private readonly AnimationClock _clock;
        private readonly List<TimeSpan> _frameStarts;

        private ImageAnimationController(Image image, BitmapDecoder decoder)
        {
            // Repeats forever whatever loop count the GIF holds, unlike WpfAnimatedGif, which by
            // default follows the GIF's own repeat count.
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            _frameStarts = new List<TimeSpan>();
            var time = TimeSpan.Zero;
            foreach (var frame in decoder.Frames)
            {
                _frameStarts.Add(time);
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += GetDelay(frame);
            }
            animation.Duration = time;
            _clock = animation.CreateClock();
            image.ApplyAnimationClock(Image.SourceProperty, _clock);
            _clock.Controller.Pause();
        }

        internal static ImageAnimationController Create(Image image)
        {
            var bitmap = image.Source as BitmapImage;
            Uri uri = bitmap?.UriSource;
            if (uri == null)
            {
                var frame = image.Source as BitmapFrame;
                if (frame?.Decoder is GifBitmapDecoder gifDecoder && gifDecoder.Frames.Count > 1)
                {
                    return new ImageAnimationController(image, gifDecoder);
                }
                return null;
            }
            if (!uri.IsAbsoluteUri && bitmap.BaseUri != null)
            {
                uri = new Uri(bitmap.BaseUri, uri);
            }
            var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            return decoder is GifBitmapDecoder && decoder.Frames.Count > 1 ? new ImageAnimationController(image, decoder) : null;
        }

        public int FrameCount => _frameStarts.Count;

        public void Play()
        {
            _clock.Controller.Resume();
        }

        public void Pause()
        {
            _clock.Controller.Pause();
        }

        public void GotoFrame(int index)
        {
            _clock.Controller.Seek(_frameStarts[index], TimeSeekOrigin.BeginTime);
        }

        private static TimeSpan GetDelay(BitmapFrame frame)
        {
            var metadata = frame.Metadata as BitmapMetadata;
            var delay = metadata != null && metadata.ContainsQuery("/grctlext/Delay") ? metadata.GetQuery("/grctlext/Delay") : null;
            var hundredths = delay is ushort value && value > 0 ? value : 10;
            return TimeSpan.FromMilliseconds(hundredths * 10);
        }
    }
}
