/*
 * WelleLio skin that sets only its name and WelleLio.xaml resources; every other value is a
 * SkinBase default.
 */
namespace GenericSkin.Skins
{
    using System;

    public class WelleLioSkin : SkinBase
    {
        public override string Name => "WelleLio";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/WelleLio.xaml", UriKind.Relative);
    }
}
