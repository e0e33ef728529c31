/*
 * Hertz skin with its own resource dictionary; it turns on the header, which SkinBase leaves off,
 * and keeps the other defaults.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class HertzSkin : SkinBase
    {
        public override string Name => "Hertz";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Hertz.xaml", UriKind.Relative);

        public override bool ShowHeaderForSkin => true;
    }
}
