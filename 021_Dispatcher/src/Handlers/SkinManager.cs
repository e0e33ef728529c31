/*
 * Chooses, applies and switches the kiosk's visual skin and its settings-above-skin layer in a WPF
 * application. At startup it narrows the registered ISkin and ISettingAboveSkin implementations
 * using kiosk properties, copies the choice into module settings, and binds five settings paths to
 * dependency properties whose callbacks drive later changes. Skin changes pass through ChangeSkin,
 * which adjusts the name for a daytime light theme and a New Year period before assigning
 * ActiveSkin, whose setter rebuilds the application's merged resource dictionaries. Two static
 * timers keep this current: one fires at the next light-theme boundary, the other just after
 * midnight to reapply dictionaries and New Year checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Helpers;
using GenericSkin.Interfaces;
using GenericSkin.Skins;
using GenericSkin.Skins.SettingsAboveSkin;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.ServiceGroup;
using log4net;
using Garvifen.BusinessObjects.UiResources;
using Utilities;
using Utilities.ExtensionHelpers;
using System.ComponentModel;

namespace Dispatcher.Handlers
{
    /// <summary>
    /// Derives from DependencyObject so settings values can be bound onto it and arrive through
    /// property-changed callbacks; INotifyPropertyChanged lets bound UI follow ActiveSkin,
    /// ActiveSettingAboveSkin and GarlandsAnimationsIsEnabled.
    /// </summary>
    public class SkinManager : DependencyObject, INotifyPropertyChanged
    {
        #region Const

        protected static readonly ILog Logger = LogManager.GetLogger("SkinManager");
        /// <summary>
        /// Static, so it is shared by every SkinManager instance, and each constructor attaches its
        /// own Elapsed handler. SetLightThemeTimer arms it for the next light/dark boundary.
        /// </summary>
        private static volatile LongTimer _lightThemeTimer = new LongTimer();
        /// <summary>
        /// Armed by StartResetDictionariesTimer for the next 00:01 after each dictionary rebuild
        /// that finds the skin dictionary.
        /// </summary>
        private static volatile LongTimer _resetDictionariesTimer = new LongTimer();
        /// <summary>
        /// Names excluded whenever AvailableSkins is built, so they never become active even though
        /// ChangeSkin has cases that map to and from them.
        /// </summary>
        private static readonly List<string> _disabledSkins = new List<string>()
        {
            "BIZ",
            "NewYearBiz"
        };
        /// <summary>
        /// Pairs each base skin with its light variant. GetSkinByTime and SetLightThemeTimer match
        /// a name against either side of a pair, so only skins listed here switch by time of day.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> _lightThemes = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("Default", "DefaultLight"),
            new KeyValuePair<string, string>("Velritro", "VelritroLight"),
            new KeyValuePair<string, string>("Slim", "SlimLight"),
            new KeyValuePair<string, string>("Minevik", "MinevikLight"),
            new KeyValuePair<string, string>("TAC", "TACLight"),
            new KeyValuePair<string, string>("WELVITO", "WELVITOLight"),
            new KeyValuePair<string, string>("BrideVia", "BrideViaLight")
        };

        public const string DefaultSkinName = "Default";
        public const string DefaultSettingsAboveSkinName = "DefaultSettings";

        #endregion

        private ISkin _activeSkin;
        private ISettingAboveSkin _activeSettingAboveSkin;
        /// <summary>
        /// Cached result of ActiveStartPage; emptied whenever the skin or settings layer changes so
        /// the next read recomputes it.
        /// </summary>
        private static string _startPage;

        #region Static members

        private ISkin DefaultSkin
        {
            get
            {
                // SingleOrDefault throws if two registered skins share the Default name; when none
                // is registered, a new DefaultSkin is built on every read.
                var defaultSkin = (from skin in DependencyManager.DependenciesOfType<ISkin>() where skin.Name == DefaultSkinName select skin).SingleOrDefault();
                if (defaultSkin == null)
                {
                    defaultSkin = new DefaultSkin();
                }

                return defaultSkin;
            }
        }

        /// <summary>
        /// Last period fetched by GetSkinByTime or SetLightThemeTimer. It is read only by the
        /// event-log messages, which print 00:00 for both ends while it is null.
        /// </summary>
        private static LightThemePeriod _lightThemePeriod;
        #endregion

        private ISettingAboveSkin DefaultSettingAboveSkin
        {
            get
            {
                // Same lookup rule as DefaultSkin: a registered entry named DefaultSettings wins,
                // otherwise a new DefaultSettings object is built on each read.
                var defaultSettingsAboveSkin =
                    (from settingAboveSkin in DependencyManager.DependenciesOfType<ISettingAboveSkin>()
                     where settingAboveSkin.Name == DefaultSettingsAboveSkinName
                     select settingAboveSkin).SingleOrDefault();
                if (defaultSettingsAboveSkin == null)
                {
                    defaultSettingsAboveSkin = new DefaultSettings();
                }

                return defaultSettingsAboveSkin;
            }
        }

        /// <summary>
        /// Keyed by skin name; ChangeSkin, SetAny and ChangeAndSaveSkin only ever pick skins from
        /// this pool.
        /// </summary>
        public Dictionary<string, ISkin> AvailableSkins { get; private set; }
        public Dictionary<string, ISettingAboveSkin> AvailableSettingsAboveSkin { get; private set; } =
            new Dictionary<string, ISettingAboveSkin>();

        private readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();
        private readonly IDBUiResourcesManager _dbUiResources = DependencyManager.Resolve<IDBUiResourcesManager>();
        private readonly IDBEventManager _eventManager = DependencyManager.Resolve<IDBEventManager>();

        /// <summary>
        /// Timer handlers are attached before Initialize because Initialize already assigns
        /// ActiveSkin, whose dictionary rebuild starts the reset timer.
        /// </summary>
        public SkinManager()
        {
            _lightThemeTimer.Elapsed += LightThemeTimer_Elapsed;
            _resetDictionariesTimer.Elapsed += ResetDictionariesTimer_Elapsed;

            Initialize();
        }

        /// <summary>
        /// Builds both pools from registrations filtered by the kiosk's Skin and SettingAboveSkin
        /// properties, writes those properties into module settings when the pools match them,
        /// activates the stored names, and only then binds the settings paths.
        /// </summary>
        private void Initialize()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var skin = _dbKioskData.GetKioskProperty(KioskPropertyKeys.Skin);
            var settingAboveSkin = _dbKioskData.GetKioskProperty(KioskPropertyKeys.SettingAboveSkin);

            if (assemblies.Any())
            {
                try
                {
                    // For a kiosk Skin of Velritro this keeps Velritro, NewYearVelritro and
                    // VelritroLight, so time and New Year switching stay inside that one family.
                    var dependencies = DependencyManager.DependenciesOfType<ISkin>()
                        .Where(x => (x.Name == skin || x.Name == "NewYear" + skin || x.Name == skin + "Light") && !_disabledSkins.Any(y => y == x.Name));

                    // ToDictionary throws when two skins share a name, which lands in the catch
                    // below.
                    var dependenciesDictionary = dependencies.ToDictionary(o => o.Name, o => o);

                    if (dependenciesDictionary.Any())
                    {
                        AvailableSkins = dependenciesDictionary;
                    }
                    else
                    {
                        // With no match for the kiosk property, every registered skin not in the
                        // disabled list becomes selectable.
                        AvailableSkins =
                            DependencyManager.DependenciesOfType<ISkin>().Where(x => !_disabledSkins.Any(y => y == x.Name))
                                .OrderBy(x => x.Name)
                                .ToDictionary(o => o.Name, o => o);
                    }

                    if (!string.IsNullOrEmpty(settingAboveSkin))
                    {
                        AvailableSettingsAboveSkin =
                            DependencyManager.DependenciesOfType<ISettingAboveSkin>()
                            .Where(x => x.Name == settingAboveSkin).ToDictionary(o => o.Name, o => o);
                    }

                    // An unknown or empty SettingAboveSkin property falls back to every registered
                    // settings layer.
                    if (!AvailableSettingsAboveSkin.Any())
                    {
                        AvailableSettingsAboveSkin =
                            DependencyManager.DependenciesOfType<ISettingAboveSkin>().ToDictionary(o => o.Name, o => o);
                    }
                }
                catch (Exception)
                {
                    // A failure while collecting registrations leaves only the built-in
                    // DefaultSkin, and adds DefaultSettings to whatever settings pool already
                    // exists.
                    AvailableSkins = new Dictionary<string, ISkin>();
                    AddSkin(new DefaultSkin());
                    AddSettingAboveSkin(new DefaultSettings());
                }

            }
            else
            {
                AvailableSkins = new Dictionary<string, ISkin>();
            }

            // All is true only when every key equals the property, or when the pool is empty. With
            // the pool Velritro and VelritroLight it is false, so module settings are not
            // overwritten in that case.
            if (!string.IsNullOrEmpty(skin) && AvailableSkins.All(x => x.Key == skin))
            {
                if (ModuleContext.Settings.UISettings.Skin != skin)
                {
                    ModuleContext.Settings.UISettings.Skin = skin;
                    ModuleContext.SettingsManager.Save();
                }
            }

            if (!string.IsNullOrEmpty(settingAboveSkin) && AvailableSettingsAboveSkin.All(x => x.Key == settingAboveSkin))
            {
                if (ModuleContext.Settings.UISettings.SettingAboveSkin != settingAboveSkin)
                {
                    ModuleContext.Settings.UISettings.SettingAboveSkin = settingAboveSkin;
                    ModuleContext.SettingsManager.Save();
                }
            }

            Logger.Info($"Автоперемикання скіна: {(ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching ? "OFF" : "ON")}.");

            // Skin must be set first: the settings-layer setter calls ResetDictionaries, which
            // reads the active skin's dictionary URI.
            SetSkinWithDefaults(ModuleContext.Settings.UISettings.Skin);
            SetSettingAboveSkinWithDefaults(ModuleContext.Settings.UISettings.SettingAboveSkin);

            // OneWay bindings from the settings manager; each later change of the bound path
            // reaches the matching PropertyChangedCallback registered below.
            var bindingFromModule = new Binding
            {
                Source = ModuleContext.SettingsManager,
                Path = new PropertyPath("Settings.UISettings.Skin"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, ActiveSkinNameProperty, bindingFromModule);

            bindingFromModule = new Binding
            {
                Source = ModuleContext.SettingsManager,
                Path = new PropertyPath("Settings.UISettings.SettingAboveSkin"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, ActiveSettingAboveSkinNameProperty, bindingFromModule);

            bindingFromModule = new Binding
            {
                Source = ModuleContext.SettingsManager,
                Path = new PropertyPath("Settings.UISettings.DisableAutoSkinSwitching"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, DisableAutoSkinSwitchingProperty, bindingFromModule);

            bindingFromModule = new Binding
            {
                Source = ModuleContext.SettingsManager,
                Path = new PropertyPath("Settings.UISettings.LightThemeFrom"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, LightThemeFromProperty, bindingFromModule);

            bindingFromModule = new Binding
            {
                Source = ModuleContext.SettingsManager,
                Path = new PropertyPath("Settings.UISettings.LightThemeTo"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, LightThemeToProperty, bindingFromModule);
        }

        /// <summary>
        /// Short-circuit chain: the requested name; otherwise Default, which is saved to settings
        /// first; otherwise a random available skin. Returns false only when all three fail.
        /// </summary>
        public bool SetSkinWithDefaults(string name)
        {
            return ChangeSkin(name) || ChangeToDefault() || SetAny();
        }

        /// <summary>
        /// Unknown names still switch to the default settings layer, but the false result tells the
        /// caller the request was not honoured.
        /// </summary>
        public bool SetSettingAboveSkinWithDefaults(string name)
        {
            if (AvailableSettingsAboveSkin.ContainsKey(name))
            {
                ActiveSettingAboveSkin = AvailableSettingsAboveSkin[name];
                return true;
            }

            ActiveSettingAboveSkin = DefaultSettingAboveSkin;

            return false;
        }

        public event EventHandler SkinChanged;

        public ISkin ActiveSkin
        {
            get
            {
                return _activeSkin;
            }

            private set
            {
                // Null and an equal skin are ignored, so reassigning the current skin does not
                // rebuild resources or raise events.
                if (value != null && !value.Equals(_activeSkin))
                {
                    // The field is stored before ResetDictionaries because that method reads the
                    // new skin's dictionary URI from it.
                    _activeSkin = value;

                    // Resources are rebuilt before notifying, so listeners of PropertyChanged and
                    // SkinChanged already see the new skin's resources.
                    ResetDictionaries(true, true);
                    NotifyPropertyChanged("ActiveSkin");

                    // Forces ActiveStartPage to recompute from the new skin on its next read.
                    _startPage = string.Empty;
                    DependencyManager.Resolve<IGroupDictionary>()?.Reload();

                    SkinChanged?.Invoke(this, EventArgs.Empty);

                    _eventManager.AddToEventLogOnBackground(EventSource.Dispatcher, EventCode.SkinChanged,
                        $"Поточний скін: {_activeSkin?.Name}. Автоперемикання скіна: {(ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching ? "OFF" : "ON")}. Період світлої теми: {_lightThemePeriod?.From.ToStringHHmm() ?? TimeSpan.Zero.ToStringHHmm()}-{_lightThemePeriod?.To.ToStringHHmm() ?? TimeSpan.Zero.ToStringHHmm()}.");
                }
            }
        }

        public ISettingAboveSkin ActiveSettingAboveSkin
        {
            get
            {
                // Never returns null to callers: before any assignment it yields the default
                // settings layer.
                return _activeSettingAboveSkin ?? DefaultSettingAboveSkin;
            }

            private set
            {
                // Same sequence as the ActiveSkin setter, minus the event-log entry.
                if (value != null && !value.Equals(_activeSettingAboveSkin))
                {
                    _activeSettingAboveSkin = value;

                    ResetDictionaries(true, true);
                    NotifyPropertyChanged("ActiveSettingAboveSkin");

                    _startPage = string.Empty;
                    DependencyManager.Resolve<IGroupDictionary>()?.Reload();

                    SkinChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string ActiveStartPage
        {
            get
            {
                if (!string.IsNullOrEmpty(_startPage))
                {
                    return _startPage;
                }

                // Identity skins always use the fixed SkinIdentityStartPage; others supply their
                // own start page.
                _startPage = ActiveSkin.IsIdentity ? "SkinIdentityStartPage" : ActiveSkin.StartPage;
                return _startPage;
            }
        }

        /// <summary>
        /// Rebuilds the application's merged dictionaries after the first two. Later merged
        /// dictionaries win in WPF lookups, so the final order is default skin, active skin, then
        /// settings layer. For example [A, B, X] becomes [A, B, S], then [A, B, S, D], then [A, B,
        /// D, S], and finally [A, B, D, S, L].
        /// </summary>
        public void ResetDictionaries(bool needUpdateResources = true, bool needResetDefaultResources = false)
        {
            var appResourceDictionaries = Application.Current.Resources.MergedDictionaries;

            var skinDictionary = new ResourceDictionary
            {
                Source = _activeSkin.ResourceDictionaryUri
            };

            // The first two merged dictionaries are kept as a fixed base; every skin-related
            // dictionary after them is discarded.
            while (appResourceDictionaries.Count > 2)
            {
                appResourceDictionaries.RemoveAt(2);
            }

            if (appResourceDictionaries.All(o => o.Source != skinDictionary.Source))
            {
                appResourceDictionaries.Add(skinDictionary);
            }

            // The default skin's dictionary is loaded as a fallback layer, so keys a custom skin
            // omits still resolve.
            if (needResetDefaultResources && !(ActiveSkin is DefaultSkin))
            {
                var defaultSkin = DefaultSkin;
                var defaultDictionary = new ResourceDictionary
                {
                    Source = defaultSkin.ResourceDictionaryUri
                };

                appResourceDictionaries.RemoveWhere(x => x.Source == defaultSkin.ResourceDictionaryUri);
                appResourceDictionaries.Add(defaultDictionary);
            }

            if (needUpdateResources)
            {
                // Moving the skin dictionary to the end puts it after the default layer, so skin
                // values override default ones.
                var oldDictionaries = appResourceDictionaries.SingleOrDefault(x => x.Source == skinDictionary.Source);
                if (oldDictionaries != null)
                {
                    appResourceDictionaries.Remove(oldDictionaries);
                    appResourceDictionaries.Add(skinDictionary);
                }
            }

            // Added last, so settings-layer keys override both skins.
            appResourceDictionaries.Add(new ResourceDictionary
            {
                Source = ActiveSettingAboveSkin.ResourceDictionaryUri
            });

            var newResource = appResourceDictionaries.SingleOrDefault(x => x.Source == skinDictionary.Source);

            // Image overrides are written into the skin dictionary, and the midnight timer is
            // re-armed after each rebuild, which makes the nightly reset repeat.
            if (newResource != null)
            {
                OverrideResources(newResource);
                StartResetDictionariesTimer();
            }
        }

        /// <summary>
        /// Replaces keys in the skin dictionary with images from local files listed in the
        /// UI-resources store, for entries marked All or matching the active skin's ToString
        /// result.
        /// </summary>
        private void OverrideResources(ResourceDictionary resource)
        {
            foreach (var overrideResourceObject in _dbUiResources.GetOverrideResources().Where(x => x.SkinName == "All" || x.SkinName == ActiveSkin.ToString()))
            {
                try
                {
                    // Entries without media or whose file is missing are skipped silently; a load
                    // failure is logged and the loop moves on to the next entry.
                    if (overrideResourceObject.Multimedia == null) continue;
                    if (!System.IO.File.Exists(overrideResourceObject.Multimedia.LocalPath)) continue;
                    resource[overrideResourceObject.Key] = new BitmapImage(new Uri(overrideResourceObject.Multimedia.LocalPath));
                }
                catch (Exception ex)
                {
                    Logger.Error($"Не вдалося завантажити Resource:\"{overrideResourceObject.Key}\", File:\"{overrideResourceObject.Multimedia.LocalPath}\"");
                    Logger.Error(ex.Message, ex);
                }
            }
        }

        public bool ChangeAndSaveSkin(string skinName)
        {
            var baseSkinProperty = _dbKioskData.GetKioskProperty(KioskPropertyKeys.Skin);
            // When the kiosk Skin property names an available skin, the skin counts as forced and
            // every request here is refused.
            bool isSkinForced = !string.IsNullOrEmpty(baseSkinProperty) && AvailableSkins.ContainsKey(baseSkinProperty);
            var isChangedSkin = AvailableSkins.ContainsKey(skinName) && !isSkinForced;
            if (isChangedSkin)
            {
                ActiveSkin = AvailableSkins[skinName];
                ModuleContext.Settings.UISettings.Skin = ActiveSkin.Name;
                ModuleContext.SettingsManager.Save();
            }
            return isChangedSkin;
        }

        /// <summary>
        /// Resolves the requested name through time of day, then New Year mapping, then
        /// availability fallbacks, and activates the result. The return value says only whether the
        /// time-adjusted name was available, not whether the skin changed.
        /// </summary>
        public bool ChangeSkin(string name, bool checkNewYear = false)
        {
            // A null name means "re-evaluate the current skin", which the timers and the
            // light-period callbacks rely on.
            var default_name = name = GetSkinByTime(name);

            // checkNewYear bypasses this shortcut so the midnight timer can apply or remove New
            // Year variants even when the light/dark choice is unchanged.
            if (ActiveSkin != null && ActiveSkin.Name == name && !checkNewYear)
            {
                return true;
            }

            var available = AvailableSkins.ContainsKey(name);
            if (available)
            {
                var garland = _dbKioskData.GetKioskProperty(KioskPropertyKeys.ChangeGarlandStatus);
                var skinIsForced = !string.IsNullOrEmpty(garland) && garland == "1";

                // Operator precedence groups this as NewYearNeedOff not "1" AND (date in period OR
                // garland forced); the single | also evaluates IsHappyNewYear every time.
                var isHappyNewYear = _dbKioskData.GetKioskProperty(KioskPropertyKeys.NewYearNeedOff) != "1" &&
                    IsHappyNewYear() | skinIsForced;

                var oldname = name;
                if (isHappyNewYear)
                {
                    // Light variants map to the same New Year skin as their base, for example
                    // DefaultLight becomes NewYearDefault.
                    switch (name)
                    {
                        case "BIZ":
                            name = "NewYearBiz";
                            break;
                        case DefaultSkinName:
                        case "DefaultLight":
                            name = "NewYearDefault";
                            break;
                        case "Velritro":
                        case "VelritroLight":
                            name = "NewYearVelritro";
                            break;
                        case "BrideVia":
                        case "BrideViaLight":
                            name = "NewYearBrideVia";
                            break;
                    }
                }
                else
                {
                    switch (name)
                    {
                        case "NewYearBiz":
                            name = "BIZ";
                            break;
                        case "NewYearDefault":
                            name = DefaultSkinName;
                            break;
                        case "NewYearVelritro":
                            name = "Velritro";
                            break;
                        case "NewYearBrideVia":
                            name = "BrideVia";
                            break;
                    }
                }

                // Fallback order: mapped name, then the pre-mapping name, then Default, then the
                // first key. First cannot throw here because the pool held the original name.
                name = AvailableSkins.ContainsKey(name) ? name : (AvailableSkins.ContainsKey(oldname) ? oldname : (AvailableSkins.ContainsKey(DefaultSkinName) ? DefaultSkinName : AvailableSkins.First().Key));

                // A mapped name is run through the time check again, so NewYearDefault turned back
                // into Default can still become DefaultLight during the day.
                if (default_name != name)
                {
                    name = GetSkinByTime(name);
                }

                if (ActiveSkin != null && ActiveSkin.Name == name)
                {
                    return true;
                }

                if (AvailableSkins.ContainsKey(name))
                {
                    // The garland flag is set before ActiveSkin so handlers of SkinChanged already
                    // see it.
                    GarlandsAnimationsIsEnabled = AvailableSkins[name].GarlandsAnimationsIsEnabled;
                    ActiveSkin = AvailableSkins[name];
                }

                // Runs even when the skin did not change, re-arming the light timer for the
                // current time.
                SetLightThemeTimer();
            }

            return available;
        }
        private bool _garlandsAnimationsIsEnabled;
        public bool GarlandsAnimationsIsEnabled
        {
            get => _garlandsAnimationsIsEnabled;
            set
            {
                if (_garlandsAnimationsIsEnabled == value)
                    return;

                _garlandsAnimationsIsEnabled = value;
                NotifyPropertyChanged(nameof(GarlandsAnimationsIsEnabled));
            }
        }

        /// <summary>
        /// Default is saved to settings before it is tried, so the stored choice already names
        /// Default even if that skin is not available.
        /// </summary>
        private bool ChangeToDefault()
        {
            ModuleContext.Settings.UISettings.Skin = DefaultSkinName;
            ModuleContext.SettingsManager.Save();
            return ChangeSkin(DefaultSkinName);
        }

        private bool SetAny()
        {
            if (AvailableSkins == null)
            {
                return false;
            }

            var count = AvailableSkins.Count;

            if (count == 0)
            {
                return false;
            }

            // Picks an index in [0, count); the same key is saved and then passed to ChangeSkin,
            // which may still swap it for its light or New Year variant.
            var rnd = new Random();

            var random = rnd.Next(0, count);

            ModuleContext.Settings.UISettings.Skin = AvailableSkins.Keys.ElementAt(random);
            ModuleContext.SettingsManager.Save();
            return ChangeSkin(AvailableSkins.Keys.ElementAt(random));
        }

        /// <summary>
        /// Ignores null and duplicate names, so the first skin registered under a name stays.
        /// </summary>
        private void AddSkin(ISkin skin)
        {
            if (skin == null)
            {
                return;
            }

            if (!AvailableSkins.ContainsKey(skin.Name))
            {
                AvailableSkins.Add(skin.Name, skin);
            }
        }

        private void AddSettingAboveSkin(ISettingAboveSkin settingAboveSkin)
        {
            if (settingAboveSkin == null)
            {
                return;
            }

            if (!AvailableSettingsAboveSkin.ContainsKey(settingAboveSkin.Name))
            {
                AvailableSettingsAboveSkin.Add(settingAboveSkin.Name, settingAboveSkin);
            }
        }

        /// <summary>
        /// Callback for the bound Settings.UISettings.Skin path: an external settings change goes
        /// through the same chain of fallbacks as startup.
        /// </summary>
        private static void ActiveSkinNameChangedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var skinManager = d as SkinManager;
            if (skinManager == null || e.NewValue == null)
            {
                return;
            }

            var activeSkinName = e.NewValue.ToString();
            skinManager.SetSkinWithDefaults(activeSkinName);
        }

        private static void ActiveSettingAboveSkinNamePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var skinManager = d as SkinManager;
            if (skinManager == null || e.NewValue == null)
            {
                return;
            }

            var settingAboveSkinName = e.NewValue.ToString();
            skinManager.SetSettingAboveSkinWithDefaults(settingAboveSkinName);
        }

        /// <summary>
        /// Shared by the three switching properties; e.Property tells which one changed.
        /// </summary>
        private static void SkinSwitchingChangedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var skinManager = d as SkinManager;
            if (skinManager == null || e.NewValue == null)
            {
                return;
            }

            if (e.Property.Name == "DisableAutoSkinSwitching")
            {
                // SetLightThemeTimer always stops the timer and restarts it only when
                // auto-switching is on.
                skinManager.SetLightThemeTimer();
            }
            else if (e.Property.Name == "LightThemeFrom" || e.Property.Name == "LightThemeTo")
            {
                // A new light period can change which variant fits now, so the current skin is
                // re-evaluated before the timer is re-armed.
                skinManager.ChangeSkin(null);
                skinManager.SetLightThemeTimer();
            }

            DBContext.EventManager?.AddToEventLogOnBackground(EventSource.Dispatcher, EventCode.SkinChanged,
                $"Поточний скін: {skinManager.ActiveSkin?.Name}. Автоперемикання скіна: {(ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching ? "OFF" : "ON")}. Період світлої теми: {_lightThemePeriod?.From.ToStringHHmm() ?? TimeSpan.Zero.ToStringHHmm()}-{_lightThemePeriod?.To.ToStringHHmm() ?? TimeSpan.Zero.ToStringHHmm()}.");

            Logger.Info($"Автоперемикання скіна: {(ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching ? "OFF" : "ON")}.");
        }

        public static readonly DependencyProperty ActiveSkinNameProperty = DependencyProperty.Register("ActiveSkinName", typeof(string), typeof(SkinManager),
            new PropertyMetadata(default(string), ActiveSkinNameChangedPropertyChangedCallback));

        public static readonly DependencyProperty ActiveSettingAboveSkinNameProperty = DependencyProperty.Register("ActiveSettingAboveSkinName", typeof(string), typeof(SkinManager),
            new PropertyMetadata(default(string), ActiveSettingAboveSkinNamePropertyChangedCallback));

        public static readonly DependencyProperty DisableAutoSkinSwitchingProperty = DependencyProperty.Register("DisableAutoSkinSwitching", typeof(bool), typeof(SkinManager),
            new PropertyMetadata(default(bool), SkinSwitchingChangedPropertyChangedCallback));

        public static readonly DependencyProperty LightThemeToProperty = DependencyProperty.Register("LightThemeTo", typeof(int), typeof(SkinManager),
            new PropertyMetadata(default(int), SkinSwitchingChangedPropertyChangedCallback));

        public static readonly DependencyProperty LightThemeFromProperty = DependencyProperty.Register("LightThemeFrom", typeof(int), typeof(SkinManager),
            new PropertyMetadata(default(int), SkinSwitchingChangedPropertyChangedCallback));

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Default period is 1 December to 31 January of the current year; the kiosk properties can
        /// override either end.
        /// </summary>
        private bool IsHappyNewYear()
        {
            var currentDate = DateTime.Today;

            var startDate =
                _dbKioskData.GetKioskProperty(KioskPropertyKeys.NewYearStartDate).GetDateOrDefault("MM.dd", new DateTime(currentDate.Year, 12, 1));
            var endDate =
                _dbKioskData.GetKioskProperty(KioskPropertyKeys.NewYearEndDate).GetDateOrDefault("MM.dd", new DateTime(currentDate.Year, 1, 31));

            return IsDateBetween(currentDate, startDate, endDate);
        }

        /// <summary>
        /// Dates are compared by day only, after the range has been moved across the year boundary.
        /// </summary>
        private bool IsDateBetween(DateTime dateToCheck, DateTime startDate, DateTime endDate)
        {
            CorrectDateRange(ref startDate, ref endDate, new DateTime?(dateToCheck));
            return dateToCheck.Date >= startDate.Date && dateToCheck.Date <= endDate.Date;
        }

        /// <summary>
        /// Moves one end by a year when the range wraps past New Year. With Dec 1 to Jan 31: on Dec
        /// 15 the end becomes Jan 31 of next year; on Jan 10 the start becomes Dec 1 of last year;
        /// on Mar 5 the start moves back as well, giving Dec 1 to Jan 31, and Mar 5 falls outside.
        /// </summary>
        private void CorrectDateRange(ref DateTime startDate, ref DateTime endDate, DateTime? todayValue = null)
        {
            var today = todayValue ?? DateTime.Now;

            if (startDate.Month > endDate.Month && startDate.Month <= today.Month ||
                (endDate.Month == startDate.Month && startDate.Month != today.Month && endDate.Day <= startDate.Day) ||
                (endDate.Month == startDate.Month && endDate.Day <= startDate.Day && startDate.Month == today.Month && startDate.Day <= today.Day))
            {
                endDate = endDate.AddYears(1);
            }
            else if (startDate.Month > endDate.Month && startDate.Month > today.Month ||
                     (endDate.Month == startDate.Month && startDate.Month == today.Month && endDate.Day <= startDate.Day))
            {
                startDate = startDate.AddYears(-1);
            }
        }

        /// <summary>
        /// Hands the switch to the default page through UIDispatcher, then posts ChangeSkin(null)
        /// to this object's dispatcher, because the rebuild touches Application resources.
        /// </summary>
        private void LightThemeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Info($"Настав час змінити скін. Поточний скін: {ActiveSkin.Name}.");
            UIDispatcher.InvokeOnDefaultPage(() =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Render,
                    new Action(() =>
                    {
                        ChangeSkin(null);
                        Logger.Info($"Скін змінено на: {ActiveSkin.Name}.");
                    }));
            }, "ЗАМІНА СКІНА ПО ТАЙМЕРУ", true);
        }
        /// <summary>
        /// Runs just after midnight: rebuilds dictionaries, then re-checks the New Year period even
        /// if the skin name is unchanged. The rebuild also re-arms this timer for the next night.
        /// </summary>
        private void ResetDictionariesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new Action(() =>
                {
                    ResetDictionaries(true);
                    ChangeSkin(null, true);
                }));
        }

        /// <summary>
        /// Returns the base or light member of the name's pair depending on whether now lies inside
        /// the light period. With Slim at 10:00 and a period of 08:00 to 20:00 the result is
        /// SlimLight.
        /// </summary>
        private string GetSkinByTime(string skinName = null)
        {
            skinName = skinName ?? ActiveSkin.Name;

            // No switching when it is disabled in settings or when only one skin is available.
            if (ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching || AvailableSkins.Count == 1)
            {
                return skinName;
            }

            var lightThemePeriod = _lightThemePeriod = SkinHelper.GetLightThemePeriod();

            if (lightThemePeriod == null)
            {
                return skinName;
            }

            // A missing match yields a default pair with a null Key, which the next check treats
            // as "not a switchable skin".
            var options = _lightThemes.FirstOrDefault(x => x.Key == skinName || x.Value == skinName);

            if (string.IsNullOrEmpty(options.Key))
            {
                return skinName;
            }

            var now = DateTime.Now;

            var finalSkin = options.Key;

            if (now >= lightThemePeriod.TimeFrom && now <= lightThemePeriod.TimeTo)
            {
                finalSkin = options.Value;
            }

            return finalSkin;
        }

        /// <summary>
        /// Stops the light timer, then re-arms it for the next boundary only when switching is on,
        /// a period exists and the active skin is in a light pair.
        /// </summary>
        public void SetLightThemeTimer()
        {
            try
            {
                if (_lightThemeTimer.Enabled)
                {
                    Logger.Info($"Зупинка таймера зміни скіна" + (ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching ? " (вимкнено в налаштуваннях)" : string.Empty) + ".");
                }

                _lightThemeTimer?.Stop();

                if (ModuleContext.SettingsManager.Settings.UISettings.DisableAutoSkinSwitching)
                {
                    return;
                }

                var lightThemePeriod = _lightThemePeriod = SkinHelper.GetLightThemePeriod();

                if (lightThemePeriod == null)
                {
                    return;
                }

                var options = _lightThemes.FirstOrDefault(x => x.Key == ActiveSkin.Name || x.Value == ActiveSkin.Name);

                if (string.IsNullOrEmpty(options.Key))
                {
                    return;
                }

                var now = DateTime.Now;

                // Boundary choice: before the period, its start; after it, tomorrow's start;
                // inside it, its end. With 07:00 to 19:00 at 21:00 the alarm is tomorrow 07:00:10.
                var time = DateTime.MinValue;
                if (now < lightThemePeriod.TimeFrom)
                {
                    time = lightThemePeriod.TimeFrom;
                }
                else if (now > lightThemePeriod.TimeTo)
                {
                    time = lightThemePeriod.TimeFrom.AddDays(1);
                }
                else if (now < lightThemePeriod.TimeTo)
                {
                    time = lightThemePeriod.TimeTo;
                }

                // The 10-second margin puts the alarm past the boundary, so GetSkinByTime sees the
                // new side when the handler runs.
                _lightThemeTimer.AlarmTime = time + TimeSpan.FromSeconds(10);
                _lightThemeTimer.Start();

                Logger.Info($"Таймер зміни скіна встановлено, час спрацювання: {_lightThemeTimer.AlarmTime:HH:mm:ss}. Залишилось часу до спрацювання: {_lightThemeTimer.Interval:HH:mm:ss}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Targets 00:01: at 14:30 today's 00:01 has passed, so the alarm is set for 00:01
        /// tomorrow.
        /// </summary>
        private void StartResetDictionariesTimer()
        {
            _resetDictionariesTimer.Stop();

            var resetTime = DateTime.Now;
            var lastResetTime = resetTime.Date.AddMinutes(1);
            if (resetTime > lastResetTime)
            {
                lastResetTime = lastResetTime.AddDays(1);
            }

            _resetDictionariesTimer.AlarmTime = lastResetTime;
            _resetDictionariesTimer.Start();
        }
    }
}
