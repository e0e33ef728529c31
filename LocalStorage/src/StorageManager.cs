using System;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;

namespace LocalStorage
{
    /// <summary>
    /// Keeps the local storage in a JSON file: Initialize reads it, Save writes it back.
    /// </summary>
    public class StorageManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StorageManager));

        private const string StorageFileName = "storage.json";

        private readonly object _locker = new object();

        public StorageManager()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StorageFileName))
        {
        }

        public StorageManager(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public Storage Storage { get; set; }

        /// <summary>
        /// Reads the storage file. A missing or damaged file gives an empty storage.
        /// </summary>
        public void Initialize()
        {
            lock (_locker)
            {
                Storage = null;
                try
                {
                    if (File.Exists(FilePath))
                    {
                        Storage = JsonConvert.DeserializeObject<Storage>(File.ReadAllText(FilePath, Encoding.UTF8));
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Помилка під час зчитування локального сховища " + FilePath, e);
                }

                Storage = Storage ?? new Storage();
            }
        }

        /// <summary>
        /// Writes the storage to a temporary file first and then puts it in place, so a failed
        /// write leaves the previous file whole.
        /// </summary>
        public void Save()
        {
            lock (_locker)
            {
                var directory = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var temporaryPath = FilePath + ".tmp";
                File.WriteAllText(temporaryPath, JsonConvert.SerializeObject(Storage, Formatting.Indented), new UTF8Encoding(false));
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
                File.Move(temporaryPath, FilePath);
            }
        }
    }
}
