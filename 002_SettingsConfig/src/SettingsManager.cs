/*
 * Loads, saves and watches the application's XML settings, keeping three copies of the main
 * settings file (main, temporary and backup) plus a separate GPRS modem file in one folder.
 * Initialize must run first. It creates the folder, reads the settings through Load, brings the
 * copies back in line, migrates older layouts, loads or defaults the GPRS settings and only then
 * starts watching the main file. Save pauses the watcher while it writes, and it rewrites the
 * copies only when the serialized settings differ from the temporary file. An outside edit of the
 * main file triggers a delayed reload on a background delegate. Migration helpers flatten old XML
 * into name/section/value items and copy the values they recognise onto a Settings object.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Linq;
using log4net;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using LocalStorage.StorageMembers.BaseMember;
using Utilities.Base64Helper;
using SettingsConfig.PPPSettings;
using Garvifen.BusinessObjects.Printers;

namespace SettingsConfig
{
    /// <summary>
    /// Holds the current Settings and GprsSettings and raises PropertyChanged when either reference
    /// is replaced. Only the GPRS migration takes a lock; the other members do no locking of their
    /// own, although the file watcher's reload runs on another thread.
    /// </summary>
    public sealed class SettingsManager : IDisposable, INotifyPropertyChanged
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SettingsManager));

        /// <summary>
        /// Триггерит событие, сообщающее об изменении настройки извне
        /// </summary>
        public event EventHandler SettingIsChangedExternally;

        /// <summary>
        /// Триггерит событие, сообщающее об изменении настройки
        /// </summary>
        public event EventHandler SettingChanged;

        /// <summary>
        /// Root of the system drive plus a fixed folder: "C:\" + "Dispatcher\Config\" gives
        /// "C:\Dispatcher\Config\". It ends with a backslash, so file names are appended by plain
        /// concatenation. Where there is no system directory (Mono off Windows), the temp folder
        /// takes the drive root's place. A folder set here (ending with the separator) replaces it.
        /// </summary>
        public static String SettingsPath { get; set; } = (Environment.SystemDirectory.Length > 0 ? Path.GetPathRoot(Environment.SystemDirectory) : Path.GetTempPath()) + @"Dispatcher\Config\";
        /// <summary>
        /// File names are appended directly to SettingsPath, so every copy lives in the same
        /// folder.
        /// </summary>
        private const String SettingsName = "garvifen.config";
        private const String SettingsNameBackup = "garvifen_backup.config";
        private const String SettingsNameTemporary = "garvifen_temporary.config";
        private const String NetworkSettingsName = "gprs.config";
        /// <summary>
        /// This field is static, so the constructor that takes a storage manager replaces it for
        /// every instance and for the static StorageManager getter.
        /// </summary>
        private static LocalStorage.StorageManager _storageManager;

        /// <summary>
        /// Получить обьект управления памятью
        /// </summary>
        public static LocalStorage.StorageManager StorageManager
        {
            get
            {
                // Resolved on first use and cached in the static field; if the constructor
                // overload has already set a value, nothing is resolved.
                return _storageManager ?? (_storageManager = Utilities.DependencyManager.Resolve<LocalStorage.StorageManager>());
            }
        }

        /// <summary>
        /// Stays null until SetupFileWatcher runs at the end of Initialize, so ToggleRaisingEvents
        /// does nothing for the writes Initialize makes.
        /// </summary>
        private FileSystemWatcher fsWatcher;

        public SettingsManager()
        {
        }

        public SettingsManager(LocalStorage.StorageManager storageManager)
        {
            // Replaces the shared static field, not per-instance state.
            _storageManager = storageManager;
        }

        ~SettingsManager()
        {
            // Lets the finalizer unhook the watcher handler and stop its events if the caller
            // never disposed this object.
            Dispose();
        }

        /// <summary>
        /// Starts true and is never set back to true. Load clears it when the main file can't be
        /// read, and Initialize clears it when the GPRS file is missing or fails to load. Its final
        /// value is Initialize's result.
        /// </summary>
        private bool isFullySuccesfull = true;

        /// <summary>
        /// Инициализация настроек (возвращает true - если настройки считаются корректно, иначе false)
        /// </summary>
        public bool Initialize()
        {
            if (!Directory.Exists(SettingsPath))
            {
                var info = Directory.CreateDirectory(SettingsPath);
                // The new folder is marked hidden and system, which is why the attribute flags are
                // added to the ones it already has.
                info.Attributes |= FileAttributes.Hidden | FileAttributes.System;
            }

            bool loaded = false;
            try
            {
                // Load returns an object or throws once every fallback has failed; loaded tracks
                // whether the catch below should attempt the old-format migration.
                Settings = Load();
                loaded = Settings != null;
                // This branch is taken only when Load read the main file itself (the flag is still
                // true) and that file exists. Example: the main and temporary texts differ, so
                // backup and temporary are both rewritten from the loaded object; if the temporary
                // file is missing it is created; a missing backup is created too.
                if (isFullySuccesfull && File.Exists(FullSettingsPath))
                {
                    if (File.Exists(FullSettingsTemporaryPath))
                    {
                        var temp = LoadXml(FullSettingsTemporaryPath);
                        var current = LoadXml(FullSettingsPath);
                        // Both sides are the trimmed file text, so this is a plain string
                        // comparison; any difference in whitespace or element order counts as a
                        // change.
                        if (temp != current)
                        {
                            SaveToFile(FullSettingsBackupPath, Settings);
                            SaveToFile(FullSettingsTemporaryPath, Settings);
                        }
                    }
                    else
                    {
                        SaveToFile(FullSettingsTemporaryPath, Settings);
                    }

                    if (!File.Exists(FullSettingsBackupPath))
                    {
                        SaveToFile(FullSettingsBackupPath, Settings);
                    }
                }
                else
                {
                    // Reached when Load fell back to the temporary, backup or storage copy, or
                    // when the main file is missing. The recovered settings are written to the
                    // temporary file and then to the main file, so the main file is restored.
                    SaveToFile(FullSettingsTemporaryPath, Settings);
                    SaveToFile(FullSettingsPath, Settings);
                    Logger.Info($"Restore {SettingsName} - відновлено з {SettingsNameBackup}.");
                }

                // An older Version triggers MigrateVersionSettings, which re-reads the main file
                // written just above.
                if (Settings.Version < Settings.CurrentVersion)
                {
                    MigrateVersionSettings(Settings);
                }
            }
            catch (Exception exc)
            {
                // Reached when every source in Load failed or the code above threw. If Load failed,
                // the main file, or failing that the backup file, is then read as the older
                // "Configuration" format. If that also fails, defaults are used.
                Logger.Error("Помилка ініціалізації налаштувань", exc);
                // Old-format migration is tried only when Load produced nothing. If Load succeeded
                // and a later step threw, the loaded settings are kept as they are.
                if (!loaded && !MigrateOldSettings())
                {
                    Logger.Info("Миграция неуспешна.Запись настроек по умолчанию");
                    Settings = new Settings();
                }
            }
            finally
            {
                // Runs on every path, including after defaults were chosen. If Save throws, its
                // exception leaves Initialize and the GPRS steps and watcher setup are skipped.
                Save();
            }

            // When the GPRS file exists, migration runs first. If it succeeds, the file has been
            // rewritten in the current layout before LoadNetwork reads it. If the file's Version
            // is already current, migration changes nothing and returns false, and the file is
            // read as it is.
            if (File.Exists(FullNetworkPath))
            {
                try
                {
                    MigrateGprsSettings();
                    GprsSettings = LoadNetwork();
                }
                catch (Exception exc)
                {
                    // Migration is tried a second time after a load failure. A false result, which
                    // also covers a file whose Version already matches, replaces the settings and
                    // the file with the embedded defaults.
                    if (!MigrateGprsSettings())
                    {
                        Logger.Info("Миграция gprs неуспешна.Запись настроек по умолчанию");
                        GprsSettings = LoadNetwork(SettingsConfig.Properties.Resources.DefaultGprs);
                        Logger.Info("Запись настроек gprs по умолчанию");
                        SaveGprsSettings();
                    }
                    // Any load failure marks initialization as not fully successful, even when
                    // migration recovered the data.
                    isFullySuccesfull = false;
                }
            }
            else
            {
                // With no GPRS file, the embedded defaults are loaded and written out, and
                // Initialize reports false.
                GprsSettings = LoadNetwork(SettingsConfig.Properties.Resources.DefaultGprs);
                Logger.Info("Запись настроек gprs по умолчанию");
                SaveGprsSettings();
                isFullySuccesfull = false;
            }

            // The watcher starts only after all of the writes above, so none of them trigger a
            // reload.
            SetupFileWatcher();

            return isFullySuccesfull;
        }

        /// <summary>
        /// Абсолютный путь к файлу настроек приложения
        /// </summary>
        public String FullSettingsPath { get { return SettingsPath + SettingsName; } }

        /// <summary>
        /// Абсолютный путь к файлу бекапа настроек приложения
        /// </summary>
        private String FullSettingsBackupPath { get { return SettingsPath + SettingsNameBackup; } }

        /// <summary>
        /// Абсолютный путь к файлу резервной копии настроек приложения
        /// </summary>
        private String FullSettingsTemporaryPath { get { return SettingsPath + SettingsNameTemporary; } }

        /// <summary>
        /// Абсолютный путь к файлу настроек модема
        /// </summary>
        private String FullNetworkPath { get { return SettingsPath + NetworkSettingsName; } }

        Settings settings;
        /// <summary>
        /// Получает или устанавливает настройки программы
        /// </summary>
        public Settings Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // PropertyChanged is raised only when the != check finds a different value;
                // assigning the same value again raises nothing.
                if (this.settings != value)
                {
                    this.settings = value;
                    this.NotifyPropertyChanged("Settings");
                }
            }
        }

        /// <summary>
        /// Возможные позиции монитора покупателя совместно с монитором оператора
        /// </summary>
        public IEnumerable<SettingsConfig.Sections.Position> MainMonitorPosition
        { get { return Enum.GetValues(typeof(SettingsConfig.Sections.Position)).Cast<SettingsConfig.Sections.Position>(); } }

        /// <summary>
        /// Возможные позиции монитора покупателя без монитора оператора
        /// </summary>
        public IEnumerable<SettingsConfig.Sections.Position> SecondMonitorPosition
        { get { return Enum.GetValues(typeof(SettingsConfig.Sections.Position)).Cast<SettingsConfig.Sections.Position>(); } }

        GprsSettings gprsSettings;
        /// <summary>
        /// Получает или устанавливает настройки GPRS модема
        /// </summary>
        public GprsSettings GprsSettings
        {
            get
            {
                return gprsSettings;
            }
            set
            {
                // Same rule as Settings: PropertyChanged("GprsSettings") is raised only when the
                // != check finds a different value.
                if (this.gprsSettings != value)
                {
                    this.gprsSettings = value;
                    this.NotifyPropertyChanged("GprsSettings");
                }
            }
        }

        /// <summary>
        /// Serializes MigrateGprsSettings so that two calls can't move and rewrite the GPRS file at
        /// the same time.
        /// </summary>
        private readonly object migrationLocker = new object();

        /// <summary>
        /// Returns the Value of the first item whose Name and Section both match exactly
        /// (case-sensitive), or null when none matches. Callers treat null and empty the same way,
        /// as "leave the default".
        /// </summary>
        private static string GetValue(IEnumerable<SettingsMigrateDataItem> list, String name, String section)
        {
            return list.FirstOrDefault(o => o.Name == name && o.Section == section)?.Value;
        }

        /// <summary>
        /// A missing attribute yields an empty string rather than null.
        /// </summary>
        private static string GetAttributeValue(XAttribute attribute)
        {
            if (attribute != null)
                return attribute.Value;
            return String.Empty;
        }

        /// <summary>
        /// Reads the main file as raw XML rather than through the serializer, flattens it and
        /// copies only the printer values onto newSetting. MigrationBackup then stamps the current
        /// version and saves. On an exception newSetting is nulled, so nothing is saved and the
        /// version stays old.
        /// </summary>
        private void MigrateVersionSettings(Settings newSetting)
        {
            Logger.InfoFormat($"Миграция версии настроек запущена: {newSetting.Version}ver. => {Settings.CurrentVersion}ver.");

            try
            {
                var xDocument = XElement.Parse(LoadXml(FullSettingsPath));
                // An early return still runs the finally block with the original object, so the
                // current version is stamped and saved even though nothing was copied.
                if (xDocument.Name != "Settings")
                {
                    Logger.Info("Текущие настройки имеют некорректный формат. Миграция прекращена");
                    return;
                }
                Logger.Info("Перенос настроек начат");

                var values = GetElements(xDocument);

                // Version migration copies only the printer values; the other Get* helpers are
                // used only by MigrateOldSettings.
                GetPrinterSettings(newSetting, values);

                Logger.Info("Перенос настроек закончен. Миграция выполнена успешно");
            }
            catch (Exception exc)
            {
                Logger.Info("Миграция неудачна", exc);
                newSetting = null;
            }
            finally
            {
                MigrationBackup(newSetting);
            }
        }

        /// <summary>
        /// Flattens the tree level by level. Each child of an element is wrapped with that
        /// element's local name as the second argument, and then each child is recursed into.
        /// Example: a root with children A and B, where A has a child C, yields A, B, then C. Since
        /// GetValue takes the first match, shallower items win when names repeat.
        /// </summary>
        private List<SettingsMigrateDataItem> GetElements(XElement element)
        {
            var items = new List<SettingsMigrateDataItem>();
            if (element.HasElements)
            {
                var elements = element.Elements();
                items.AddRange(elements.Select(o =>
                {
                    return new SettingsMigrateDataItem(o, element.Name.LocalName);
                }).ToList());
                foreach (var item in element.Elements())
                {
                    items.AddRange(GetElements(item));
                }
            }
            return items;
        }

        /// <summary>
        /// A null argument means the migration failed, and nothing happens. Otherwise the object
        /// becomes Settings, is stamped with CurrentVersion and saved. Save writes the files only
        /// when the content differs from the temporary copy.
        /// </summary>
        private void MigrationBackup(Settings newSetting)
        {
            if (newSetting != null)
            {
                Logger.Info("Сохранение считанных параметров");
                Settings = newSetting;
                Settings.Version = Settings.CurrentVersion;
                Save();
                Logger.Info("Сохранение считанных параметров успешно завершено");
            }
        }

        /// <summary>
        /// Each value is applied only when it is present and parses. Anything else keeps whatever
        /// newSetting already held, which for old-format migration is a fresh Settings.
        /// </summary>
        private static void GetOtherSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            var maxNotSendPaymentsCount = GetValue(values, "MaxNotSendPaymentsCount", "GlobalSettings");
            if (!string.IsNullOrEmpty(maxNotSendPaymentsCount) && int.TryParse(maxNotSendPaymentsCount, out int sendPaymentsCount))
            {
                newSetting.NotSendPaymentsLimit = sendPaymentsCount;
            }

            var barcodeReader = GetValue(values, "BarcodeReaderPort", "GlobalSettings");
            if (!string.IsNullOrEmpty(barcodeReader))
            {
                newSetting.DeviceSettings.BarcodeReaderPort = barcodeReader;
            }

            var dispencerPort = GetValue(values, "DispenserPort", "GlobalSettings");
            if (!string.IsNullOrEmpty(dispencerPort))
            {
                newSetting.DeviceSettings.DispenserPort = dispencerPort;
            }

            var dispenserType = GetValue(values, "DispenserType", "GlobalSettings");
            if (!string.IsNullOrEmpty(dispenserType))
            {
                newSetting.DeviceSettings.DispenserType = dispenserType;
            }

            var карточный = GetValue(values, "CardReaderType", "GlobalSettings");
            if (!string.IsNullOrEmpty(карточный))
            {
                newSetting.DeviceSettings.CardReaderType = карточный;
            }

            var appAutoRun = GetValue(values, "Autorunner", "Autorun");
            if (!string.IsNullOrEmpty(appAutoRun))
            {
                // Autorun entries are '|'-separated, with empty pieces dropped. Example:
                // "a.exe||b.exe|" becomes ["a.exe", "b.exe"].
                newSetting.AutorunItems = appAutoRun.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Same pattern as above for the bill validator section. bool.TryParse accepts "True" or
        /// "false" in any letter case, but not "1" or "0".
        /// </summary>
        private static void GetValidatorSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            var selectedType = GetValue(values, "SelectedValidator", "BillValidatorSettings");
            if (!string.IsNullOrEmpty(selectedType))
            {
                newSetting.ValidatorSettings.SelectedValidator = selectedType;
            }

            var cassette = GetValue(values, "CassetteCapacity", "BillValidatorSettings");
            if (!string.IsNullOrEmpty(cassette) && int.TryParse(cassette, out int casetteCapacity))
            {
                newSetting.ValidatorSettings.CasetteCapacity = casetteCapacity;
            }

            var withoutValid = GetValue(values, "AllowWorkWithOutValidator", "BillValidatorSettings");
            if (!string.IsNullOrEmpty(withoutValid) && bool.TryParse(withoutValid, out bool allowWorkCash))
            {
                newSetting.ValidatorSettings.AllowWorkWithOutValidator = allowWorkCash;
            }
            var secureMode = GetValue(values, "SecureMode", "BillValidatorSettings");
            if (!string.IsNullOrEmpty(secureMode) && bool.TryParse(secureMode, out bool secure))
            {
                newSetting.ValidatorSettings.SecureMode = secure;
            }
        }

        /// <summary>
        /// Fills the default printer from the "PrinterSettings" section. The second printer is
        /// filled from "SecondPrinterSettings" only when the Printers collection already holds more
        /// than one entry; no entry is ever added here.
        /// </summary>
        private static void GetPrinterSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            var workWithoutPrinter = GetValue(values, "WorkWithoutPrinter", "PrinterSettings");
            if (!string.IsNullOrEmpty(workWithoutPrinter) && bool.TryParse(workWithoutPrinter, out bool printer))
            {
                newSetting.PrintersSettings.WorkWithoutPrinter = printer;
            }
            var usePrinterManager = GetValue(values, "UsePrinterManager", "PrinterSettings");
            if (!string.IsNullOrEmpty(usePrinterManager) && bool.TryParse(usePrinterManager, out bool usingManager))
            {
                newSetting.PrintersSettings.UsePrinterManager = usingManager;
            }
            // A null default printer is replaced with a new PrinterTypeSettings before it is
            // filled, so the assignment below never stores null.
            var defaultPrinter = newSetting.PrintersSettings.DefaultPrinter ?? new PrinterTypeSettings();
            newSetting.PrintersSettings.DefaultPrinter = ParsePrinterSettings(defaultPrinter, values, "PrinterSettings");

            if (newSetting.PrintersSettings.Printers.Count > 1)
            {
                var secondaryPrinter = newSetting.PrintersSettings[1] ?? new PrinterTypeSettings();
                // The second printer is reached through PrintersSettings' indexer at position 1,
                // which is read and written back.
                newSetting.PrintersSettings[1] = ParsePrinterSettings(secondaryPrinter, values, "SecondPrinterSettings");
            }
        }

        /// <summary>
        /// Mutates and returns the same printer object. Several keys are looked up under one name
        /// and then an alternative one. Example: a section with Port=COM3 and no PrinterPort sets
        /// Port to "COM3". The ?? falls back only when the first name is absent entirely; a present
        /// but empty value stops the fallback and is then skipped.
        /// </summary>
        private static PrinterTypeSettings ParsePrinterSettings(PrinterTypeSettings printer, List<SettingsMigrateDataItem> values, string section)
        {
            var type = GetValue(values, "PrinterType", section) ?? GetValue(values, "Type", section);
            var printerPort = GetValue(values, "PrinterPort", section) ?? GetValue(values, "Port", section);
            var printerName = GetValue(values, "PrinterName", section) ?? GetValue(values, "Name", section);
            var cutAfterPrint = GetValue(values, "CuttAfterPrint", section) ?? GetValue(values, "CutAfterPrint", section);
            var useCommands = GetValue(values, "UseCommands", section);
            var encoding = GetValue(values, "Encoding", section);
            var printAsImage = GetValue(values, "PrintAsImage", section);
            var lastName = GetValue(values, "LastPrinterName", section);
            var lastPort = GetValue(values, "LastPrinterPort", section);
            var barcodeType = GetValue(values, "BarcodeType", section);

            if (!string.IsNullOrEmpty(type))
            {
                printer.Type = type;
            }

            if (!string.IsNullOrEmpty(printerPort))
            {
                printer.Port = printerPort;
            }

            if (!string.IsNullOrEmpty(printerName))
            {
                printer.Name = printerName;
            }
            if (!string.IsNullOrEmpty(barcodeType))
            {
                printer.BarcodeType = barcodeType;
            }
            if (!string.IsNullOrEmpty(useCommands) && bool.TryParse(useCommands, out bool useComm))
            {
                printer.UseCommands = useComm;
            }
            if (!string.IsNullOrEmpty(cutAfterPrint) && bool.TryParse(cutAfterPrint, out bool cutText))
            {
                printer.CutAfterPrint = cutText;
            }
            if (!string.IsNullOrEmpty(encoding))
            {
                printer.Encoding = encoding;
            }
            if (!string.IsNullOrEmpty(printAsImage) && bool.TryParse(printAsImage, out bool printImage))
            {
                printer.PrintAsImage = printImage;
            }
            if (!string.IsNullOrEmpty(lastName))
            {
                printer.LastUsedPrinter = lastName;
            }
            if (!string.IsNullOrEmpty(lastPort))
            {
                printer.LastUsedPort = lastPort;
            }
            return printer;
        }

        /// <summary>
        /// The two player and pointer flags come from "GlobalSettings", while the skin comes from
        /// the "UISettings" section.
        /// </summary>
        private static void GetUISettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            var isEnabled = GetValue(values, "EnableAdvertisementPlayer", "GlobalSettings");
            if (!string.IsNullOrEmpty(isEnabled) && bool.TryParse(isEnabled, out bool enabled))
            {
                newSetting.UISettings.AdvertisementPlayerEnabled = enabled;
            }
            var mousePointer = GetValue(values, "ShowMousePointer", "GlobalSettings");
            if (!string.IsNullOrEmpty(mousePointer) && bool.TryParse(mousePointer, out bool showMouse))
            {
                newSetting.UISettings.ShowMousePointer = showMouse;
            }
            var skin = GetValue(values, "Skin", "UISettings");
            if (!string.IsNullOrEmpty(skin))
            {
                newSetting.UISettings.Skin = skin;
            }
        }

        private static void GetNetworkSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            var apiUrl = GetValue(values, "KioskApiURL", "GlobalSettings");
            if (!string.IsNullOrEmpty(apiUrl))
            {
                newSetting.NetworkSettings.KioskApiURL = apiUrl;
            }

            var attemptsCount = GetValue(values, "ConnectionAbortiveAttemptsCount", "GlobalSettings");
            if (!string.IsNullOrEmpty(attemptsCount) && int.TryParse(attemptsCount, out int attempts))
            {
                newSetting.NetworkSettings.RetryCount = attempts;
            }

            var connectionTimeout = GetValue(values, "ConnectionBrokenTimeout", "GlobalSettings");
            if (!string.IsNullOrEmpty(connectionTimeout) && int.TryParse(connectionTimeout, out int timeout))
            {
                // The stored number is read as minutes. Example: "5" becomes a five-minute
                // ConnectionTimeout.
                newSetting.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(timeout);
            }

            // When UseGPRSModem is present, it alone decides, and UseLan is ignored even if
            // UseGPRSModem fails to parse. Otherwise UseLan is inverted: UseLan=true gives
            // UseModem=false.
            var modem = GetValue(values, "UseGPRSModem", "NetworkSettings");
            if (!string.IsNullOrEmpty(modem))
            {
                if (bool.TryParse(modem, out bool use))
                {
                    newSetting.NetworkSettings.UseModem = use;
                }
            }
            else
            {
                var lan = GetValue(values, "UseLan", "NetworkSettings");
                if (!string.IsNullOrEmpty(lan) && bool.TryParse(lan, out bool useLan))
                {
                    newSetting.NetworkSettings.UseModem = !useLan;
                }
            }

            var gprs = GetValue(values, "GPRSModemBrand", "NetworkSettings");
            if (!string.IsNullOrEmpty(gprs))
            {
                newSetting.NetworkSettings.ModemSettings.Brand = gprs;
            }
        }

        /// <summary>
        /// On failure, the backup file is tried once, as long as the failing path is not the backup
        /// itself and the backup exists. The recursion stops there. If the backup fails too, its
        /// exception is the one that propagates.
        /// </summary>
        private XElement LoadSettings(string path)
        {
            try
            {
                return XElement.Load(path);
            }
            catch (Exception e)
            {
                Logger.Info("Помилка при завантаженні " + Path.GetFileName(path) + "\n" + e.Message);
                if (path != FullSettingsBackupPath && File.Exists(FullSettingsBackupPath))
                {
                    return LoadSettings(FullSettingsBackupPath);
                }

                throw;
            }
        }

        /// <summary>
        /// Handles the older layout whose root is "Configuration". Only direct children are read,
        /// with no section argument. A wrong root or zero children returns false with nothing
        /// saved. On success the five copy helpers run in order, and the finally block saves the
        /// result through MigrationBackup.
        /// </summary>
        private bool MigrateOldSettings()
        {
            Settings newSetting = null;
            Logger.Info("Миграция настроек запущена");
            try
            {
                var xDocument = LoadSettings(FullSettingsPath);
                if (xDocument.Name != "Configuration")
                {
                    Logger.Info("Текущие настройки имеют некорректный формат. Миграция прекращена");
                    return false;
                }
                var migrateValues = xDocument.Elements().Select(o => new SettingsMigrateDataItem(o)).ToList();
                if (migrateValues.Count == 0)
                {
                    return false;
                }
                // Logs every item that was read, one per line, using each item's string form.
                Logger.Info("Настройки загружены. Загруженные параметры:\r\n" + migrateValues.Aggregate(string.Empty, (s, item) => $"{s}{item}\r\n"));
                newSetting = new Settings();
                Logger.Info("Перенос настроек начат");

                GetNetworkSettings(newSetting, migrateValues);

                GetUISettings(newSetting, migrateValues);

                GetPrinterSettings(newSetting, migrateValues);

                GetValidatorSettings(newSetting, migrateValues);

                GetOtherSettings(newSetting, migrateValues);

                Logger.Info("Перенос настроек закончен. Миграция выполнена успешно");
                return true;
            }

            catch (Exception exc)
            {
                Logger.Info("Миграция неудачна", exc);
                newSetting = null;
                return false;
            }
            finally
            {
                MigrationBackup(newSetting);
            }
        }

        /// <summary>
        /// Returns true only when the file parses, its root is "GprsSettings", its Version is
        /// missing or differs from a new GprsSettings' Version, and the entries convert. On success
        /// the original file is moved to ".backup" when no such file exists yet, and the migrated
        /// settings are saved over it.
        /// </summary>
        private bool MigrateGprsSettings()
        {
            lock (migrationLocker)
            {
                bool success = false;
                // Each row holds, in order: a name, MCC, MNC, balance commands separated by '|',
                // and a phone-number command. Indexes 0 to 4 below rely on this order.
                var gprsOperators = new string[][] {
                    new[] { "Vodafone", "255", "01", "*101#|*777*1#", "*161#" },
                    new[] { "Minevik", "255", "03", "*111#|*112#", "*161#" },
                    new[] { "Lifecell", "255", "06", "*111#|*121#", "*161#" },
                    new[] { "Utel", "255", "07", "*100#|*121#", "*161#" }
                };

                var gprsSettings = new GprsSettings();
                try
                {

                    XElement xDocument = XElement.Parse(LoadXml(FullNetworkPath));
                    if (xDocument.Name != "GprsSettings")
                    {
                        Logger.Info("Текущие gprs настройки имеют некорректный формат. Миграция прекращена");
                        return success;
                    }

                    // Compared as strings with a fresh GprsSettings' Version. A match means the
                    // file is already current and is left untouched, and false is returned.
                    if (!string.IsNullOrEmpty(xDocument?.Element("Version")?.Value) && xDocument.Element("Version")?.Value == gprsSettings.Version.ToString())
                    {
                        return success;
                    }

                    Logger.Info("Миграция gprs настроек запущена");
                    // A missing "Settings" element makes Element return null, so the chained call
                    // throws and the catch returns false. Missing child elements become null
                    // fields.
                    gprsSettings.Settings = xDocument.Element("Settings").Elements("GprsSetting").Select(o => new GprsSetting()
                    {
                        Name = o.Element("Name")?.Value,
                        MCC = o.Element("MCC")?.Value,
                        MNC = o.Element("MNC")?.Value,
                        InitializeCommand = o.Element("InitializeCommand")?.Value,
                        Number = o.Element("Number")?.Value,
                        Login = o.Element("Login")?.Value,
                        Password = o.Element("Password")?.Value,
                        BalanceCommands = o.Element("BalanceCommands")?.Value,
                        PhoneNumberCommands = o.Element("PhoneNumberCommands")?.Value
                    }).ToArray();

                    foreach (var gprsSetting in gprsSettings.Settings)
                    {
                        // A row matches only when both MCC and MNC are equal as strings. A matched
                        // entry takes the row's name, and it keeps its own commands unless they
                        // are empty.
                        var hardcodedOperator = gprsOperators.FirstOrDefault(o => gprsSetting.MCC == o[1] && gprsSetting.MNC == o[2]);
                        if (hardcodedOperator != null)
                        {
                            gprsSetting.Name = hardcodedOperator[0];
                            gprsSetting.BalanceCommands = string.IsNullOrEmpty(gprsSetting.BalanceCommands) ? hardcodedOperator[3] : gprsSetting.BalanceCommands;
                            gprsSetting.PhoneNumberCommands = string.IsNullOrEmpty(gprsSetting.PhoneNumberCommands) ? hardcodedOperator[4] : gprsSetting.PhoneNumberCommands;
                        }
                    }

                    Logger.Info("Перенос GPRS настроек закончен. Миграция выполнена успешно");
                    // success is set before returning so that the finally block sees it and saves.
                    return success = true;
                }
                catch (Exception e)
                {
                    Logger.Info("Миграция GPRS неудачна", e);
                    // Nulling here keeps the finally block from saving, and success is still false
                    // anyway.
                    gprsSettings = null;
                    return false;
                }
                finally
                {
                    if (success && File.Exists(FullNetworkPath))
                    {
                        Logger.Info("Перемещение старого файла GPRS настроек");
                        if (!File.Exists(FullNetworkPath + ".backup"))
                        {
                            // If a ".backup" file already exists, the move is skipped and the
                            // original file is simply overwritten by the save below.
                            File.Move(FullNetworkPath, FullNetworkPath + ".backup");
                        }

                        if (gprsSettings != null)
                        {
                            Logger.Info("Сохранение считанных GPRS параметров");
                            GprsSettings = gprsSettings;
                            SaveGprsSettings();
                            Logger.Info("Сохранение считанных GPRS параметров успешно завершено");
                        }
                    }
                }
            }
        }

        private void SetupFileWatcher()
        {
            // Watches only the main settings file, and only for last-write changes. The temporary
            // and backup copies are ignored.
            fsWatcher = new FileSystemWatcher
            {
                Path = SettingsPath,
                NotifyFilter = NotifyFilters.LastWrite,
                Filter = SettingsName
            };

            fsWatcher.Changed += SettingsFileChanged;
            ToggleRaisingEvents(true);
        }

        private delegate void LoadSettingsAsync(TimeSpan waitTime);

        /// <summary>
        /// Sleeps first so the outside writer can finish, then runs the full Load fallback chain.
        /// Settings is replaced only with a non-null result. SettingIsChangedExternally is raised
        /// after a completed load. If the load throws, the exception is logged and no event is
        /// raised.
        /// </summary>
        private void ReloadSettings(TimeSpan timeout)
        {
            Thread.Sleep((int)timeout.TotalMilliseconds);
            try
            {
                Logger.Info("Настройки были изменены извне. Загрузка настроек..");

                var loaded = Load();
                Logger.Info("Настройки загружены");

                if (loaded != null)
                {
                    Settings = loaded;
                    Logger.Info("Настройки применены");
                }
                SettingIsChangedExternally?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logger.Info("Загрузка файла настроек неудачна", e);
            }
        }

        /// <summary>
        /// Turns the watcher off before scheduling, so that the several Changed events one write
        /// can cause lead to a single reload. The reload runs through BeginInvoke after a
        /// one-second delay.
        /// </summary>
        private void SettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            ToggleRaisingEvents(false);
            var action = new LoadSettingsAsync(ReloadSettings);
            action.BeginInvoke(TimeSpan.FromSeconds(1), SettingsLoaderCallback, null);
        }

        private void SettingsLoaderCallback(IAsyncResult ar)
        {
            // Runs when ReloadSettings returns. ReloadSettings catches its own exceptions, so
            // watching resumes after both success and failure.
            ToggleRaisingEvents(true);
        }

        private void ToggleRaisingEvents(bool state)
        {
            // Does nothing before SetupFileWatcher has run.
            if (fsWatcher != null)
            {
                fsWatcher.EnableRaisingEvents = state;
            }
        }

        /// <summary>
        /// Загружает настройки из файла
        /// </summary>
        /// <returns>Считанные настройки</returns>
        public Settings Load()
        {
            // Tries the sources in this order: main file, temporary, backup, then the
            // "SettingsBackup" value in local storage. Each failure is logged before the next
            // source is tried. Only a failure of the main file clears isFullySuccesfull.
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            try
            {
                using (StringReader rdr = new StringReader(LoadXml(FullSettingsPath)))
                {
                    return serializer.Deserialize(rdr) as Settings;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Помилка під час зчитування " + Path.GetFileName(FullSettingsPath) + "\n" + e.Message);
                isFullySuccesfull = false;
                try
                {
                    // The temporary copy is tried before the backup because Save rewrites it right
                    // after the main file.
                    var path = FullSettingsTemporaryPath;
                    if (File.Exists(path))
                    {
                        Logger.Info("Спроба зчитування " + Path.GetFileName(path));
                        using (StringReader rdr = new StringReader(LoadXml(path)))
                        {
                            var setingsTemp = serializer.Deserialize(rdr) as Settings;
                            Logger.Info("Завантажено " + Path.GetFileName(path));
                            return setingsTemp;
                        }
                    }
                    else
                    {
                        Logger.Info("Файл не знайдено " + Path.GetFileName(path));
                    }
                }
                catch (Exception eTemp)
                {
                    Logger.Info("Помилка під час зчитування " + Path.GetFileName(FullSettingsTemporaryPath) + "\n" + eTemp.Message);
                }

                try
                {
                    var path = FullSettingsBackupPath;
                    if (!File.Exists(path))
                    {
                        Logger.Info("Не знайдено файл " + Path.GetFileName(path));
                    }
                    else
                    {
                        Logger.Info("Спроба зчитування " + Path.GetFileName(path));
                        using (StringReader rdr = new StringReader(LoadXml(path)))
                        {
                            return serializer.Deserialize(rdr) as Settings;
                        }
                    }
                }
                catch (Exception btExc)
                {
                    Logger.Info("Помилка під час зчитування " + Path.GetFileName(FullSettingsBackupPath) + "\n" + btExc.Message);
                }

                // This is the last fallback: a string kept in local storage under "SettingsBackup"
                // and decoded by Base64URLDecode before it is deserialized. Exceptions raised here
                // propagate unchanged.
                var settingBackup = ((BaseStorageMember)StorageManager.Storage.Settings).GetValue<string>("SettingsBackup");
                if (string.IsNullOrEmpty(settingBackup))
                {
                    Logger.Info("Не знайдено бекап в локальному сховищі.");
                    // The inner catches have finished, so this rethrows the main file's original
                    // exception.
                    throw;
                }
                using (var stringReader = new StringReader(Base64Helper.Base64URLDecode(settingBackup)))
                {
                    return serializer.Deserialize(stringReader) as Settings;
                }
            }
        }

        private string LoadXml(string path)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing. The text is trimmed, and a missing file throws.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
                return reader.ReadToEnd().Trim();
        }

        /// <summary>
        /// Returns null for a missing or unreadable file. In Save, null never equals the serialized
        /// text, so the files get written.
        /// </summary>
        private string SafeLoadXml(string path)
        {
            try
            {
                if (File.Exists(path))
                    return LoadXml(path);
            }
            catch
            {
            }
            return null;
        }

        public GprsSettings LoadNetwork()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GprsSettings));
            // Reads the GPRS file with the same sharing and trimming as LoadXml, then deserializes
            // it. A missing file throws.
            using (var fs = new FileStream(FullNetworkPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
            using (var stringReader = new StringReader(reader.ReadToEnd().Trim()))
                return serializer.Deserialize(stringReader) as GprsSettings;
        }

        public GprsSettings LoadNetwork(string data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GprsSettings));
            // Used with the embedded default GPRS resource. The text is trimmed before it is
            // deserialized.
            using (var stringReader = new StringReader(data.Trim()))
                return serializer.Deserialize(stringReader) as GprsSettings;
        }

        /// <summary>
        /// Записывает настройки в файл
        /// </summary>
        /// <param name="settingsToSave">Настройки для записи в файл</param>
        /// <remarks>In case of an error while saving the settings, settings are loaded from backup.</remarks>
        public void Save(Settings settingsToSave)
        {
            if (settingsToSave == null)
            {
                throw new ArgumentNullException("Argument settingsToSave cannot be null.");
            }

            try
            {
                // Assigning the property first raises PropertyChanged before any file is written.
                Settings = settingsToSave;
                Save();

                // Version migration runs after the save, so it re-reads the main file that was
                // just written.
                if (Settings.Version < Settings.CurrentVersion)
                {
                    MigrateVersionSettings(Settings);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Не вдалося зберегти налаштування. " + e.Message, e);
                Load();
            }
        }

        public void Save()
        {
            // The watcher is off while the files are written, so these writes don't trigger an
            // outside-change reload. The finally block turns it back on.
            ToggleRaisingEvents(false);

            try
            {
                var serializer = new XmlSerializer(typeof(Settings));
                // The in-memory text of the current settings, compared below with the temporary
                // file to detect changes.
                var newSettings = SerializeToXml(Settings);

                // Creates the main file, and below it the backup, when either is missing. These
                // writes happen even when the change check then finds nothing new.
                if (!File.Exists(FullSettingsPath))
                {
                    using (StreamWriter wr = new StreamWriter(FullSettingsPath, false, new UTF8Encoding(false)))
                    {
                        serializer.Serialize(wr.BaseStream, Settings);
                    }
                }

                if (!File.Exists(FullSettingsBackupPath))
                {
                    using (StreamWriter wr = new StreamWriter(FullSettingsBackupPath, false, new UTF8Encoding(false)))
                    {
                        serializer.Serialize(wr.BaseStream, Settings);
                    }
                }

                // The temporary file is the reference copy. Example: unchanged settings leave all
                // three files untouched and raise no SettingChanged; any difference rewrites main,
                // then temporary, then backup, and then raises the event.
                if (SafeLoadXml(FullSettingsTemporaryPath) != newSettings)
                {
                    SaveToFile(FullSettingsPath, settings, serializer);
                    SaveToFile(FullSettingsTemporaryPath, settings, serializer);
                    SaveToFile(FullSettingsBackupPath, settings, serializer);

                    SettingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, so Save(Settings) and Initialize see the
                // failure.
                Logger.Error(e.Message);
                throw;
            }
            finally
            {
                ToggleRaisingEvents(true);
            }
        }

        /// <summary>
        /// Overwrites the GPRS file with the current GprsSettings. The serializer writes directly
        /// to the underlying stream of a file that was truncated when it was opened.
        /// </summary>
        private void SaveGprsSettings()
        {
            var serializer = new XmlSerializer(typeof(GprsSettings));
            using (StreamWriter wr = new StreamWriter(FullNetworkPath, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(wr.BaseStream, GprsSettings);
            }
        }

        public void Dispose()
        {
            // Does nothing when Initialize never created the watcher. Otherwise the handler is
            // removed and events are switched off.
            if (fsWatcher != null)
            {
                fsWatcher.Changed -= SettingsFileChanged;
                ToggleRaisingEvents(false);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on the caller's thread. The reload path therefore raises it from
        /// the background thread.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Serializes to memory and reads the bytes back as UTF-8 text. The flush and the seek to
        /// the start are needed for the reader to see the whole document. Save uses the result only
        /// for comparison.
        /// </summary>
        public static string SerializeToXml(Settings obj)
        {
            var s = new XmlSerializer(typeof(Settings));
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter wr = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    s.Serialize(wr.BaseStream, obj);
                    wr.Flush();

                    stream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The optional serializer lets Save reuse one instance for its three writes. Each file is
        /// truncated and then rewritten in full.
        /// </summary>
        private void SaveToFile(string filePath, Settings settings, XmlSerializer serializer = null)
        {
            serializer = serializer ?? new XmlSerializer(typeof(Settings));
            using (StreamWriter wr = new StreamWriter(filePath, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(wr.BaseStream, settings);
            }
        }
    }
}
