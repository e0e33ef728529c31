using System;
using System.IO;
using LocalStorage;
using Xunit;

namespace Program.Tests
{
    public class LocalStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N") + ".json");

        public void Dispose()
        {
            File.Delete(_file);
        }

        private StorageManager Fresh()
        {
            // Every call reads the file anew, the way a restart would.
            var manager = new StorageManager(_file);
            manager.Initialize();
            return manager;
        }

        [Fact]
        public void SavedValuesOutliveARestartUntilRemoved()
        {
            var manager = Fresh();
            manager.Storage.AfterStart.SetValue("LastExitCode", 3);
            manager.Storage.AfterStart.SetValue("OnNeedSearchPos", true);
            manager.Save();

            var afterRestart = Fresh();
            Assert.Equal(3, afterRestart.Storage.AfterStart.Value<int>("LastExitCode"));
            Assert.True(afterRestart.Storage.AfterStart.Value<bool>("OnNeedSearchPos"));

            afterRestart.Storage.AfterStart.RemoveValue("LastExitCode");
            afterRestart.Save();

            var later = Fresh();
            // A removed value reads back as null, while the other saved value remains.
            Assert.Null(later.Storage.AfterStart.Value<int>("LastExitCode"));
            Assert.True(later.Storage.AfterStart.Value<bool>("OnNeedSearchPos"));
        }

        [Fact]
        public void DamagedStorageFileGivesAnEmptyStorage()
        {
            // The JSON is cut off.
            File.WriteAllText(_file, "{ \"AfterStart\": ");

            // Initialize does not throw on a damaged file.
            var manager = Fresh();

            Assert.Null(manager.Storage.AfterStart.Value<int>("LastExitCode"));
            Assert.Null(manager.Storage.Settings.GetValue<string>("SettingsBackup"));
        }
    }
}
