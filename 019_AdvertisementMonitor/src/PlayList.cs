/*
 * Keeps the ordered list of advertisement media files to play and hands them out one at a time.
 * The list comes from the advertisement manager. It is reloaded whenever the caller walks past its
 * last item or the remote controller reports an update. On each reload it is filtered to files
 * that exist in the media folder and are not excluded, and an event-log entry records whether any
 * files were missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Interfaces;
using Interfaces.DB;
using Interfaces.Event;
using Garvifen.BusinessObjects.PlayList;
using Utilities;

namespace AdvertisementMonitor
{
    public class PlayList
    {
        /// <summary>
        /// Текущий индекс в списке видео
        /// </summary>
        private int index;

        private readonly string dirName;
        private const string Delimeter = ";";

        private IRemoteController remoteController;
        /// <summary>
        /// контроллер отправки ответа сервера
        /// </summary>
        public IRemoteController RemoteController
        {
            get { return remoteController ?? (remoteController = DependencyManager.Resolve<IRemoteController>()); }
        }
        /// <summary>
        /// Список видео
        /// </summary>
        private List<PlayListItem> playList = new List<PlayListItem>();

        public PlayList()
        {
            // Media folder at the root of the system drive, e.g. a system directory on C: gives
            // C:\Dispatcher\Media\; it is created here if absent.
            dirName = Path.GetPathRoot(Environment.SystemDirectory) + @"Dispatcher\Media\";
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            if (RemoteController != null)
            {
                // The handler only sets a flag; the new list is fetched on the next GetNextFile
                // call.
                RemoteController.PlayListUpdated += RemoteController_PlayListUpdated;
            }
        }

        void RemoteController_PlayListUpdated(object sender, System.EventArgs e)
        {
            needUpdatePlayList = true;
        }

        /// <summary>
        /// Количество объектов в плейлисте
        /// </summary>
        public int Length
        {
            get { return playList.Count; }
        }

        /// <summary>
        /// Текущий объект в плейлисте
        /// </summary>
        public PlayListItem CurrentFile
        {
            get
            {
                // On an empty list, index 0 yields null rather than throwing.
                if (playList.Count > index)
                {
                    return playList[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Следующий объект в плейлисте
        /// </summary>
        public PlayListItem GetNextFile
        {
            get
            {
                PlayListItem playListItem = null;
                // Advances only while a next item exists and no update is pending. E.g. with three
                // items and index 2, 3 > 3 fails, so the list is fetched again and its first item
                // returned; the list is thus reloaded at every wrap-around.
                if (playList.Count > index + 1 && !needUpdatePlayList)
                {
                    playListItem = playList[index + 1];
                    index++;
                }
                else
                {
                    index = 0;
                    if (needUpdatePlayList)
                    {
                        // Exclusions survive ordinary wrap-arounds but are dropped once the remote
                        // controller has announced a new list.
                        excludedFiles.Clear();
                    }
                    playList = ModuleHelper.AdvertisementManager.PlayListFiles;
                    needUpdatePlayList = false;
                    CheckFilesForExist();
                    if (playList.Count > 0)
                    {
                        playListItem = playList[0];
                    }
                }

                return playListItem;
            }
        }

        /// <summary>
        /// Starts true so that the first GetNextFile call loads the list.
        /// </summary>
        private bool needUpdatePlayList = true;
        private readonly List<PlayListItem> excludedFiles = new List<PlayListItem>();
        /// <summary>
        /// Takes effect at the next reload, when CheckFilesForExist filters by List.Contains;
        /// adding the same file twice changes nothing.
        /// </summary>
        public void ExcludeFileFromPlayList(PlayListItem file)
        {
            if (!excludedFiles.Contains(file))
            {
                excludedFiles.Add(file);
            }
        }

        /// <summary>
        /// Проверяет, что все объекты в плейлисте существуют на диске
        /// </summary>
        private void CheckFilesForExist()
        {
            string filesNames = string.Empty;

            var tempList = new List<PlayListItem>();

            foreach (var fileName in playList)
            {
                // Names are relative to the media folder here. Missing names are joined with the
                // delimiter, e.g. a.mp4;b.mp4.
                if (!File.Exists(dirName + fileName.FileName))
                {
                    if (string.IsNullOrEmpty(filesNames))
                    {
                        filesNames += fileName.FileName;
                    }
                    else
                    {
                        filesNames = filesNames + Delimeter + fileName.FileName;
                    }
                }
                else
                {
                    // Rewrites FileName to a full path on the item object itself.
                    fileName.FileName = dirName + fileName.FileName;
                    if (!excludedFiles.Contains(fileName))
                    {
                        tempList.Add(fileName);
                    }
                }
            }

            playList = tempList;

            var eventManager = DependencyManager.Resolve<IDBEventManager>();

            // One entry per reload: the missing-file code with the joined names, or the found code
            // with no text.
            if (!string.IsNullOrEmpty(filesNames))
            {
                eventManager.AddToEventLog(EventSource.Garvifen, EventCode.AdvertisementFileNotFound_402, filesNames);
            }
            else
            {
                eventManager.AddToEventLog(EventSource.Garvifen, EventCode.AdvertisementFileFound_400, null);
            }

        }
    }
}
