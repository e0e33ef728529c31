/*
 * Skin named BIZ with its own resource dictionary; it shows the header, which SkinBase leaves off
 * by default.
 */
namespace GenericSkin.Skins
{
    using System;

    public class BizSkin : SkinBase
    {
        public override string Name => "BIZ";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/BIZ.xaml", UriKind.Relative);
        public override bool ShowHeaderForSkin => true;
    }
}
