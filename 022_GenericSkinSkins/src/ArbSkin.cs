/*
 * Skin named ARB that keeps every SkinBase default and supplies only its ARB.xaml resource
 * dictionary.
 */
namespace GenericSkin.Skins
{
    using System;

    public class ArbSkin : SkinBase
    {
        public override string Name => "ARB";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/ARB.xaml", UriKind.Relative);
    }
}
