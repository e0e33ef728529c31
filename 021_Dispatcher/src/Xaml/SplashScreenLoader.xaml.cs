/*
 * Shows a window that plays a looping splash video chosen by loader type. The constructor resolves
 * the video path, starts playback and hooks the end of the media so the video rewinds and replays.
 * When the window's dispatcher starts shutting down, the handler unhooks, stops and releases the
 * media. The path lookup uses a per-skin folder under the system drive root, and if the file is
 * absent there it first copies it from the application's Images/Animations folder for that skin.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Dispatcher.Helpers.UI;

namespace Dispatcher.Xaml
{
	/// <summary>
	/// Interaction logic for SplashScreenLoader.xaml
	/// </summary>
	public partial class SplashScreenLoader : Window
	{
        public SplashScreenLoader(LoaderType typeScreen)
		{
			InitializeComponent();
            // The returned path always points into the system-drive folder, so playback reads the
            // copied file rather than the application folder.
            Video.Source = new Uri(GetVideoPath(typeScreen));
            Video.Play();
            Video.MediaEnded += Initialization_MediaEnded;
	        Video.Visibility = Visibility.Visible;
            // Cleanup is tied to the window's dispatcher shutting down, not to the window closing.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
		}

        private string GetVideoPath(LoaderType typeScreen)
        {
            // Uses the enum member's name, so a member named Foo maps to Foo.mp4.
            string fileFullName = typeScreen + ".mp4";

            // Root of the drive that holds the system directory, for example C:\ when that
            // directory is on drive C.
            string diskPath = Path.GetPathRoot(Environment.SystemDirectory); ;
            string skinFolder = SplashScreenLoaderHelper.GetLoaderFolderBySkin();
            string pathToFile = Path.Combine(Path.Combine(diskPath, @"Dispatcher\Multimedia\Videos\"), skinFolder);

            // Copies only when the file is absent; an existing file is reused as is.
            if (!File.Exists(pathToFile + fileFullName))
            {
                DirectoryInfo di = new DirectoryInfo(pathToFile);
                if (!di.Exists)
                    di.Create();

                // FileMode.Create truncates any file already at the destination before the copy
                // writes into it.
                using (FileStream dest = new FileStream(Path.Combine(pathToFile, fileFullName), FileMode.Create))
                {
                    FileStream source = File.OpenRead(Path.Combine(Path.Combine(Environment.CurrentDirectory, Path.Combine(@"Images/Animations/", skinFolder)), fileFullName));
                    CopyTo(source, dest);
                }
            }

            return Path.Combine(pathToFile, fileFullName);
        }

        void CopyTo(Stream input, FileStream output)
        {
            // Reads in 16 KB chunks until Read returns 0, which marks the end of the input.
            var buffer = new byte[16 * 1024];
            int bytes;
            while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytes);
            }
        }

        void Initialization_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero and playing again makes the video loop for as long as the window
            // lives.
            Video.Position = TimeSpan.Zero;
            Video.Play();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Detached first so that stopping and clearing the source cannot restart playback
            // through the end handler.
            Video.MediaEnded -= Initialization_MediaEnded;

            Video?.Stop();
            Video.Visibility = Visibility.Collapsed;
            Video.Source = null;
            GC.Collect();
        }
	}
}
