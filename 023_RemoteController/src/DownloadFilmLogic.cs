using System;
using System.Threading;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Media;
using Garvifen.TerminalServer.UpdatesService;
using Interfaces.Network.Loader;
using Utilities;

namespace RemoteController
{
    /// <summary>
    /// Downloads the video clip named in the command ("file_name=clip.mp4;md5=...;") into the
    /// folder the advertisement player plays from.
    /// </summary>
    internal class DownloadFilmLogic
    {
        /// <summary>
        /// Media is the catalog handed to the download manager for every clip.
        /// </summary>
        private const string MediaCatalog = "Media";

        private readonly KioskCommand _command;
        private readonly IUpdatesService _client;

        public DownloadFilmLogic(KioskCommand command, IUpdatesService client)
        {
            _command = command;
            _client = client;
        }

        public CancellationToken CancellationToken { get; set; }

        public void Execute()
        {
            var arguments = new KioskArguments(_command?.RawArgs);
            // A missing or empty file_name stops the command before any download. md5 is passed on
            // as given, even when absent.
            var fileName = arguments["file_name"];
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("Не задано ім'я файлу відеоролика.");

            var film = new Multimedia { MultimediaCatalog = MediaCatalog, MultimediaName = fileName, MultimediaMd5 = arguments["md5"] };
            // A failed download is reported by throwing, with the manager's ErrorMessage appended
            // to the text.
            if (!DependencyManager.Resolve<IMultimediaDownloadManager>().BeginDownload(film, CancellationToken))
                throw new InvalidOperationException($"Не вдалося завантажити відеоролик {fileName}. {film.ErrorMessage}");

            // ErrorMessage carries the success text as well.
            if (_command != null)
                _command.ErrorMessage = $"Відеоролик {fileName} завантажено.";
        }
    }
}
