using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Garvifen.BusinessObjects.PlayList;
using log4net;

namespace AdvertisementMonitor
{
    /// <summary>
    /// Plays the PlayList one file after another: videos to their end, images for their
    /// ImageDisplayDuration seconds. A file that fails to play is left out of the list. With an
    /// empty list it looks again after a minute.
    /// </summary>
    public class MediaElementWrapper : ContentControl
    {
        private static readonly ILog Logger = LogManager.GetLogger("MediaElementWrapper");
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        private const int DefaultImageDisplayDuration = 10;
        private static readonly TimeSpan EmptyListRetry = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Manual so that only Play and Stop drive playback. Close on unload releases the open
        /// file.
        /// </summary>
        private readonly MediaElement _media = new MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Close,
            Stretch = Stretch.Uniform
        };
        /// <summary>
        /// Image and video share one grid cell; PlayNext keeps only one of them visible.
        /// </summary>
        private readonly Image _image = new Image { Stretch = Stretch.Uniform, Visibility = Visibility.Collapsed };
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private PlayList _playList;
        private PlayListItem _current;

        public MediaElementWrapper()
        {
            Background = Brushes.Black;
            var grid = new Grid();
            grid.Children.Add(_media);
            grid.Children.Add(_image);
            Content = grid;
            _media.MediaEnded += (s, e) => PlayNext();
            _media.MediaFailed += (s, e) => Failed(e.ErrorException);
            _timer.Tick += (s, e) => PlayNext();
            // Each Loaded starts playback again from the next file.
            Loaded += (s, e) => PlayNext();
        }

        /// <summary>
        /// Handle of the window that shows the player.
        /// </summary>
        public IntPtr Handle { get; set; }

        /// <summary>
        /// Stops both the timer and the video. A later Loaded starts playback again through
        /// PlayNext.
        /// </summary>
        public void Unload()
        {
            _timer.Stop();
            _media.Stop();
            _media.Close();
        }

        private void PlayNext()
        {
            // Stopped first, so a pending image or retry tick can't start a second file while this
            // one plays.
            _timer.Stop();
            try
            {
                // Any exception while taking the next file counts as an empty list: the wrapper
                // waits a minute and tries again.
                _playList = _playList ?? new PlayList();
                _current = _playList.GetNextFile;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                _current = null;
            }

            if (_current == null)
            {
                _media.Close();
                Wait(EmptyListRetry);
                return;
            }

            var uri = new Uri(_current.FileName, UriKind.RelativeOrAbsolute);
            // Path.GetExtension keeps the dot, as the list does, and lowercasing lets ".JPG"
            // match. Anything else goes to the MediaElement.
            if (ImageExtensions.Contains(Path.GetExtension(_current.FileName)?.ToLowerInvariant()))
            {
                try
                {
                    _media.Close();
                    _media.Visibility = Visibility.Collapsed;
                    _image.Source = new BitmapImage(uri);
                    _image.Visibility = Visibility.Visible;
                    // An item without ImageDisplayDuration stays 10 seconds.
                    Wait(TimeSpan.FromSeconds(_current.ImageDisplayDuration ?? DefaultImageDisplayDuration));
                }
                catch (Exception e)
                {
                    Failed(e);
                }
                return;
            }

            _image.Visibility = Visibility.Collapsed;
            _media.Visibility = Visibility.Visible;
            _media.Source = uri;
            // A video sets no timer; MediaEnded or MediaFailed moves playback on.
            _media.Play();
        }

        private void Failed(Exception e)
        {
            Logger.Error($"Не вдалося відтворити {_current?.FileName}", e);
            // With no current item there is nothing to leave out of the list.
            if (_current != null)
                _playList.ExcludeFileFromPlayList(_current);
            // Through the dispatcher, so a list of broken files does not recurse.
            Dispatcher.BeginInvoke(new Action(PlayNext), DispatcherPriority.Background);
        }

        private void Wait(TimeSpan interval)
        {
            _timer.Interval = interval;
            _timer.Start();
        }
    }
}
