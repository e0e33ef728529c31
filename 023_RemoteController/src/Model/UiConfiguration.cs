namespace RemoteController.Model
{
    /// <summary>UISettings as the server sends them; a null value keeps the local one.</summary>
    public class UiConfiguration
    {
        /// <summary>
        /// Null members keep the local value, so a partial update changes only what is set.
        /// </summary>
        public string Skin { get; set; }
        public string SettingAboveSkin { get; set; }
        public bool? DisableAutoSkinSwitching { get; set; }
        public int? LightThemeFrom { get; set; }
        public int? LightThemeTo { get; set; }
        public string Language { get; set; }
        public string MainMonitor { get; set; }
        public string MainDisplayResolution { get; set; }
        public bool? SetDisplayResolutionAfterStart { get; set; }
        public bool? OnlyOneMonitor { get; set; }
        public bool? WideFormatMonitor { get; set; }
        public bool? FullScreenMode { get; set; }
        public bool? Topmost { get; set; }
        public bool? ShowMousePointer { get; set; }
        public bool? UseSlimIfNotAccelerated { get; set; }
        public bool? AdvertisementPlayerEnabled { get; set; }
        public string AdvertisementPlayerMonitor { get; set; }
        public int? MaxServicesAmount { get; set; }
        public bool? NeedToFreezeServicesPage { get; set; }
        public int? FreezeDuration { get; set; }
        public bool? EnableShiftScreenContent { get; set; }
        public int? ShiftScreenContentSize { get; set; }
        public int? ShiftScreenContentInterval { get; set; }
        public bool? ResetAreYouHereTimerOnClick { get; set; }
    }
}
