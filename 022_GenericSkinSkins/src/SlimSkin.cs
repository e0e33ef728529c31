/*
 * Slim skin that turns off general animations, which SkinBase turns on, and otherwise keeps the
 * base defaults with Slim.xaml resources.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class SlimSkin : SkinBase
    {
        public override string Name => "Slim";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Slim.xaml", UriKind.Relative);

        public override bool AnimationsEnabled => false;
    }
}
