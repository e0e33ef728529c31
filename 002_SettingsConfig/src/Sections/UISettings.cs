using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// User interface section: skin, language, monitors and screen behaviour. Setters notify only
    /// on a real change.
    /// </summary>
    [Serializable]
    public class UISettings : SettingsSection
    {
        private string _skin = "Default";
        private string _settingAboveSkin;
        private bool _disableAutoSkinSwitching;
        private int _lightThemeFrom;
        private int _lightThemeTo;
        private string _language;
        private Position _mainMonitorPosition = Position.Top;
        private Position _secondMonitorPosition = Position.Bottom;
        private string _mainMonitor;
        private string _mainDisplayResolution;
        private bool _setDisplayResolutionAfterStart;
        private bool _onlyOneMonitor;
        private bool _wideFormatMonitor;
        private bool _fullScreenMode = true;
        private bool _topmost = true;
        private bool _showMousePointer;
        private bool _useSlimIfNotAccelerated;
        private bool _advertisementPlayerEnabled = true;
        private string _advertisementPlayerMonitor;
        private int _maxServicesAmount = 10;
        private bool _needToFreezeServicesPage;
        private int _freezeDuration = 3;
        private bool _enableShiftScreenContent;
        private int _shiftScreenContentSize = 10;
        private int _shiftScreenContentInterval = 60;
        private bool _resetAreYouHereTimerOnClick = true;

        public string Skin { get { return _skin; } set { Set(ref _skin, value); } }

        public string SettingAboveSkin { get { return _settingAboveSkin; } set { Set(ref _settingAboveSkin, value); } }

        public bool DisableAutoSkinSwitching { get { return _disableAutoSkinSwitching; } set { Set(ref _disableAutoSkinSwitching, value); } }

        /// <summary>
        /// Start of the light theme, in minutes from midnight. Equal From and To mean no light
        /// theme period.
        /// </summary>
        public int LightThemeFrom
        {
            get { return _lightThemeFrom; }
            set { if (Set(ref _lightThemeFrom, value)) NotifyPropertyChanged(nameof(LightThemeFromTime)); }
        }

        /// <summary>
        /// End of the light theme, in minutes from midnight.
        /// </summary>
        public int LightThemeTo
        {
            get { return _lightThemeTo; }
            set { if (Set(ref _lightThemeTo, value)) NotifyPropertyChanged(nameof(LightThemeToTime)); }
        }

        /// <summary>
        /// LightThemeFrom as a time of day.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LightThemeFromTime
        {
            get { return TimeSpan.FromMinutes(LightThemeFrom); }
            set { LightThemeFrom = (int)value.TotalMinutes; }
        }

        /// <summary>
        /// LightThemeTo as a time of day.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LightThemeToTime
        {
            get { return TimeSpan.FromMinutes(LightThemeTo); }
            set { LightThemeTo = (int)value.TotalMinutes; }
        }

        /// <summary>
        /// Culture name of the interface language, e.g. "uk-UA".
        /// </summary>
        public string Language { get { return _language; } set { Set(ref _language, value); } }

        public Position MainMonitorPosition { get { return _mainMonitorPosition; } set { Set(ref _mainMonitorPosition, value); } }

        public Position SecondMonitorPosition { get { return _secondMonitorPosition; } set { Set(ref _secondMonitorPosition, value); } }

        /// <summary>
        /// Where the second monitor's window goes when the main window takes its position.
        /// Fixed, so not written to XML.
        /// </summary>
        [XmlIgnore]
        public List<PositionTransition> TransitionTable { get; } = new List<PositionTransition>
        {
            new PositionTransition { CurrentPosition = Position.Top, TransitionPosition = Position.Bottom },
            new PositionTransition { CurrentPosition = Position.Bottom, TransitionPosition = Position.Top },
            new PositionTransition { CurrentPosition = Position.Center, TransitionPosition = Position.Bottom }
        };

        /// <summary>
        /// Name of the display the main window is shown on.
        /// </summary>
        public string MainMonitor { get { return _mainMonitor; } set { Set(ref _mainMonitor, value); } }

        public string MainDisplayResolution { get { return _mainDisplayResolution; } set { Set(ref _mainDisplayResolution, value); } }

        public bool SetDisplayResolutionAfterStart { get { return _setDisplayResolutionAfterStart; } set { Set(ref _setDisplayResolutionAfterStart, value); } }

        public bool OnlyOneMonitor { get { return _onlyOneMonitor; } set { Set(ref _onlyOneMonitor, value); } }

        public bool WideFormatMonitor { get { return _wideFormatMonitor; } set { Set(ref _wideFormatMonitor, value); } }

        public bool FullScreenMode { get { return _fullScreenMode; } set { Set(ref _fullScreenMode, value); } }

        public bool Topmost { get { return _topmost; } set { Set(ref _topmost, value); } }

        public bool ShowMousePointer { get { return _showMousePointer; } set { Set(ref _showMousePointer, value); } }

        public bool UseSlimIfNotAccelerated { get { return _useSlimIfNotAccelerated; } set { Set(ref _useSlimIfNotAccelerated, value); } }

        public bool AdvertisementPlayerEnabled { get { return _advertisementPlayerEnabled; } set { Set(ref _advertisementPlayerEnabled, value); } }

        /// <summary>
        /// Display name of the advertisement player's monitor; empty takes the first one that is
        /// not primary.
        /// </summary>
        public string AdvertisementPlayerMonitor { get { return _advertisementPlayerMonitor; } set { Set(ref _advertisementPlayerMonitor, value); } }

        public int MaxServicesAmount { get { return _maxServicesAmount; } set { Set(ref _maxServicesAmount, value); } }

        public bool NeedToFreezeServicesPage { get { return _needToFreezeServicesPage; } set { Set(ref _needToFreezeServicesPage, value); } }

        public int FreezeDuration { get { return _freezeDuration; } set { Set(ref _freezeDuration, value); } }

        public bool EnableShiftScreenContent { get { return _enableShiftScreenContent; } set { Set(ref _enableShiftScreenContent, value); } }

        /// <summary>
        /// Pixels the screen content is shifted by.
        /// </summary>
        public int ShiftScreenContentSize { get { return _shiftScreenContentSize; } set { Set(ref _shiftScreenContentSize, value); } }

        /// <summary>
        /// Seconds between two shifts of the screen content.
        /// </summary>
        public int ShiftScreenContentInterval { get { return _shiftScreenContentInterval; } set { Set(ref _shiftScreenContentInterval, value); } }

        public bool ResetAreYouHereTimerOnClick { get { return _resetAreYouHereTimerOnClick; } set { Set(ref _resetAreYouHereTimerOnClick, value); } }
    }
}
