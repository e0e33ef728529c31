/*
 * Light TAC variant that derives from SkinBase rather than TacSkin, so it sets the start section
 * UID 2078 itself.
 */
namespace GenericSkin.Skins
{
    using System;

    public class TacLightSkin : SkinBase
    {
        public override string Name => "TACLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/TacLight.xaml", UriKind.Relative);

        public override int UiStartUid => 2078;
    }
}
