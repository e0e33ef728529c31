/*
 * Settings-above-skin entry named BlueGroupButtons, whose resource dictionary lies in the
 * Themes/SettingsAboveSkin folder of the GenericSkin assembly.
 */
namespace GenericSkin.Skins.SettingsAboveSkin
{
    using System;

    public class BlueGroupButtons : SettingAboveSkinBase
    {
        public override string Name => "BlueGroupButtons";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/SettingsAboveSkin/BlueGroupButtons.xaml", UriKind.Relative);
    }
}
