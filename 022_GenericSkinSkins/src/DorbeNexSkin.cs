/*
 * Skin named DorbeNex that sets only its name and resources, leaving start page, header and
 * animations at SkinBase defaults.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class DorbeNexSkin : SkinBase
    {
        public override string Name => "DorbeNex";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/DorbeNex.xaml", UriKind.Relative);
    }
}
