using System;
using System.IO;
using System.Xml.Linq;
using Garvifen.BusinessObjects.SystemEvent;
using LocalStorage;
using SettingsConfig;
using Utilities.Base64Helper;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// SettingsManager keeps its folder and StorageManager in static members, so every test that
    /// uses it runs in this collection, one at a time.
    /// </summary>
    [CollectionDefinition("SettingsManager")]
    public class SettingsManagerCollection
    {
    }

    [Collection("SettingsManager")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Read during field initialisation, before the constructor changes SettingsPath, so
        /// Dispose can put the old value back.
        /// </summary>
        private readonly string _previousPath = SettingsManager.SettingsPath;
        private readonly string _folder;
        private readonly StorageManager _storage;

        public SettingsTests()
        {
            // A new folder per test, so no file left by another test is read.
            _folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            SettingsManager.SettingsPath = _folder;
            Directory.CreateDirectory(_folder);
            _storage = new StorageManager(Path.Combine(_folder, "storage.json"));
            _storage.Initialize();
        }

        public void Dispose()
        {
            SettingsManager.SettingsPath = _previousPath;
            Directory.Delete(_folder, true);
        }

        private string MainFile => Path.Combine(_folder, "garvifen.config");
        private string TemporaryFile => Path.Combine(_folder, "garvifen_temporary.config");
        private string BackupFile => Path.Combine(_folder, "garvifen_backup.config");

        /// <summary>
        /// The manager is disposed right after Initialize, and only its Settings are read
        /// afterwards. Initialize returns false whenever a file was missing or had to be restored.
        /// </summary>
        private SettingsManager Load(out bool fullySuccessful)
        {
            var manager = new SettingsManager(_storage);
            fullySuccessful = manager.Initialize();
            manager.Dispose();
            return manager;
        }

        /// <summary>
        /// NotSendPaymentsLimit defaults to 5, so 7 here shows a saved value and not a default.
        /// </summary>
        private void SaveChangedSettings()
        {
            bool ignored;
            var manager = Load(out ignored);
            var s = manager.Settings;
            s.NotSendPaymentsLimit = 7;
            s.NetworkSettings.KioskApiURL = "http://localhost:8088/api";
            s.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(3);
            s.UISettings.Skin = "Dark";
            s.UISettings.LightThemeFromTime = new TimeSpan(8, 30, 0);
            s.DeviceSettings.AutoSettlementTime = new TimeSpan(22, 15, 0);
            s.SystemTaskSettings.Settings = new[]
            {
                new SystemTaskSetting { EventType = SystemEventType.Shutdown, BeginTime = 1350, IsEnabled = true }
            };
            manager.Save();
        }

        private static void AssertChangedSettings(Settings s)
        {
            Assert.Equal(7, s.NotSendPaymentsLimit);
            Assert.Equal("http://localhost:8088/api", s.NetworkSettings.KioskApiURL);
            Assert.Equal(TimeSpan.FromMinutes(3), s.NetworkSettings.ConnectionTimeout);
            Assert.Equal("Dark", s.UISettings.Skin);
            Assert.Equal(new TimeSpan(8, 30, 0), s.UISettings.LightThemeFromTime);
            Assert.Equal(new TimeSpan(22, 15, 0), s.DeviceSettings.AutoSettlementTime);
            var task = Assert.Single(s.SystemTaskSettings.Settings);
            Assert.Equal(SystemEventType.Shutdown, task.EventType);
            Assert.Equal(1350, task.BeginTime);
        }

        [Fact]
        public void SavedSettingsAreReadBackByAFreshLoad()
        {
            SaveChangedSettings();

            bool fullySuccessful;
            var fresh = Load(out fullySuccessful);

            Assert.True(fullySuccessful);
            AssertChangedSettings(fresh.Settings);
            Assert.Equal(Settings.CurrentVersion, fresh.Settings.Version);
        }

        [Fact]
        public void MissingSettingsFileGivesDefaultsWrittenToDisk()
        {
            bool fullySuccessful;
            var manager = Load(out fullySuccessful);

            // Even with no file the result is false, but defaults are written to all three files.
            Assert.False(fullySuccessful);
            Assert.Equal(5, manager.Settings.NotSendPaymentsLimit);
            Assert.True(File.Exists(MainFile));
            Assert.True(File.Exists(TemporaryFile));
            Assert.True(File.Exists(BackupFile));
            Assert.Equal(4, manager.GprsSettings.Settings.Length);
            Assert.Contains(manager.GprsSettings.Settings, o => o.MCC == "255" && o.MNC == "06" && o.Name == "Lifecell");
        }

        [Fact]
        public void DamagedSettingsFileIsRestoredFromItsCopy()
        {
            SaveChangedSettings();
            // Cutting the XML short makes the main file unreadable while its copies stay intact.
            File.WriteAllText(MainFile, "<Settings><NotSendPaym");

            bool fullySuccessful;
            var restored = Load(out fullySuccessful);

            Assert.False(fullySuccessful);
            AssertChangedSettings(restored.Settings);
            // The restored main file is valid XML again.
            Assert.Equal("Settings", XElement.Load(MainFile).Name.LocalName);
        }

        [Fact]
        public void DamagedFilesAreRestoredFromLocalStorage()
        {
            SaveChangedSettings();
            // The backup in local storage is the settings XML in Base64URL form. Save writes it to
            // disk because a fresh StorageManager reads it back below.
            var xml = SettingsManager.SerializeToXml(Load(out _).Settings);
            _storage.Storage.Settings.SetValue("SettingsBackup", xml.Base64URLEncode());
            _storage.Save();
            foreach (var file in new[] { MainFile, TemporaryFile, BackupFile })
                File.WriteAllText(file, "damaged");

            var storage = new StorageManager(_storage.FilePath);
            storage.Initialize();
            var manager = new SettingsManager(storage);
            manager.Initialize();
            manager.Dispose();

            AssertChangedSettings(manager.Settings);
        }

        [Fact]
        public void DamagedFilesWithoutAnyBackupGiveDefaults()
        {
            SaveChangedSettings();
            foreach (var file in new[] { MainFile, TemporaryFile, BackupFile })
                File.WriteAllText(file, "damaged");

            var manager = Load(out _);

            Assert.Equal(5, manager.Settings.NotSendPaymentsLimit);
            Assert.NotEqual("Dark", manager.Settings.UISettings.Skin);
            Assert.Equal("Settings", XElement.Load(MainFile).Name.LocalName);
        }

        [Fact]
        public void OldConfigurationFileIsMigrated()
        {
            // Old format: ConnectionBrokenTimeout counts minutes, UseLan true means no modem, and
            // the Autorun list is split on '|' with empty entries dropped, so "a.exe||b.exe|"
            // gives two items.
            File.WriteAllText(MainFile,
                "<Configuration>" +
                "<GlobalSettings name=\"KioskApiURL\">http://localhost:9000/api</GlobalSettings>" +
                "<GlobalSettings name=\"MaxNotSendPaymentsCount\">9</GlobalSettings>" +
                "<GlobalSettings name=\"ConnectionBrokenTimeout\">7</GlobalSettings>" +
                "<NetworkSettings name=\"UseLan\">true</NetworkSettings>" +
                "<Autorun name=\"Autorunner\">a.exe||b.exe|</Autorun>" +
                "</Configuration>");

            var manager = Load(out _);
            var s = manager.Settings;

            Assert.Equal("http://localhost:9000/api", s.NetworkSettings.KioskApiURL);
            Assert.Equal(9, s.NotSendPaymentsLimit);
            Assert.Equal(TimeSpan.FromMinutes(7), s.NetworkSettings.ConnectionTimeout);
            Assert.False(s.NetworkSettings.UseModem);
            Assert.Equal(new[] { "a.exe", "b.exe" }, s.AutorunItems);
            Assert.Equal(Settings.CurrentVersion, s.Version);

            // A second load reads the migrated values again.
            var reloaded = Load(out _);
            Assert.Equal("http://localhost:9000/api", reloaded.Settings.NetworkSettings.KioskApiURL);
        }
    }
}
