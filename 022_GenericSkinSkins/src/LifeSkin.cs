/*
 * Life skin with its own resources, a start page under StartPages instead of Services, and the
 * header shown where SkinBase hides it.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class LifeSkin : SkinBase
    {
        public override string Name => "Life";
        public override string StartPage => "StartPages/LifeStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Life.xaml", UriKind.Relative);

        public override bool ShowHeaderForSkin => true;
    }
}
