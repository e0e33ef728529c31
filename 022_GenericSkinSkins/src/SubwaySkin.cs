/*
 * Subway skin whose start page is StartPages/SubwayStart instead of the SkinBase default Services;
 * its other settings stay at base values.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class SubwaySkin : SkinBase
    {
        public override string Name => "Subway";
        public override string StartPage => "StartPages/SubwayStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Subway.xaml", UriKind.Relative);
    }
}
