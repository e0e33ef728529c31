/*
 * SlimLight skin with its own resources and general animations off, unlike the SkinBase default of
 * on; garlands stay off.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class SlimLightSkin : SkinBase
    {
        public override string Name => "SlimLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/SlimLight.xaml", UriKind.Relative);

        public override bool AnimationsEnabled => false;
    }
}
