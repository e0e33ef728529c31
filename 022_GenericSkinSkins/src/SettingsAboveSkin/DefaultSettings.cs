/*
 * Default settings-above-skin entry; its Name is "Default", the same string DefaultSkin returns,
 * though the two are unrelated types.
 */
namespace GenericSkin.Skins.SettingsAboveSkin
{
    using System;

    public class DefaultSettings : SettingAboveSkinBase
    {
        public override string Name => "Default";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/SettingsAboveSkin/DefaultSettings.xaml", UriKind.Relative);
    }
}
