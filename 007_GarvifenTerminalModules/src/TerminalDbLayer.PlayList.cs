/*
 * Stores and reads the terminal's playlist in the PLAYLIST table. UpdatePlayList replaces every
 * row inside one locked transaction. PlayListFiles returns the items sorted by sort_order, with
 * unsorted items last, and PlayListFilesCount gives the number of rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

using Garvifen.BusinessObjects.PlayList;
using Garvifen.Terminal.Modules.Helper;

namespace Garvifen.Terminal.Modules
{
    // ReSharper disable once InconsistentNaming
    internal partial class TerminalDbLayer
    {
        public int PlayListFilesCount
        {
            get
            {
                int result = 0;

                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) as count FROM PLAYLIST", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // COUNT(*) always returns exactly one row, so this branch always runs and
                        // an empty table gives 0.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = reader.SafeValue<int>("count");
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// A null list changes nothing. Any other list, even an empty one, deletes all rows and
        /// inserts the new items within one transaction. If an insert throws, disposing the
        /// uncommitted transaction keeps the old playlist.
        /// </summary>
        public void UpdatePlayList(List<PlayListItem> playList)
        {
            lock (_locker)
            {
                if (playList == null)
                {
                    return;
                }

                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM PLAYLIST", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    foreach (PlayListItem data in playList)
                    {
                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO PLAYLIST (file_name, image_display_duration, sort_order) VALUES (@file_name, @image_display_duration, @sort_order)", Connection, transaction))
                        {
                            command.Parameters.Add("@file_name", DbType.String);
                            command.Parameters["@file_name"].Value = data.FileName;
                            command.Parameters.Add("@image_display_duration", DbType.Int32);
                            // A missing duration or sort order is stored as SQL NULL rather than a
                            // number, which PlayListFiles reads back as null.
                            command.Parameters["@image_display_duration"].Value = data.ImageDisplayDuration ?? (object)DBNull.Value;
                            command.Parameters.Add("@sort_order", DbType.Int32);
                            command.Parameters["@sort_order"].Value = data.SortOrder ?? (object)DBNull.Value;

                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.CheckAndCommit(true);
                }
            }
        }

        public List<PlayListItem> PlayListFiles
        {
            get
            {
                var result = new List<PlayListItem>();

                // A NULL sort_order is replaced by long.MaxValue, so unsorted items come after
                // every numbered one. For example, orders 2, NULL and 1 are returned as 1, 2,
                // NULL.
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM PLAYLIST ORDER BY ifnull(sort_order, 9223372036854775807) ASC", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var plItem = new PlayListItem
                                {
                                    PlayListId = reader.SafeValue<int>("playlist_id"),
                                    FileName = reader.GetString(reader.GetOrdinal("file_name")),
                                    ImageDisplayDuration = reader.SafeValue<int?>("image_display_duration"),
                                    SortOrder = reader.SafeValue<int?>("sort_order"),
                                };

                                result.Add(plItem);
                            }
                        }
                    }
                }

                return result;
            }
        }
    }
}
