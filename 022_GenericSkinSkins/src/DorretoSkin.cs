/*
 * Skin named Dorreto that keeps SkinBase defaults except for its resources and a start page under
 * StartPages instead of Services.
 */
namespace GenericSkin.Skins
{
    using System;

    public class DorretoSkin : SkinBase
    {
        public override string Name => "Dorreto";
        public override string StartPage => "StartPages/DorretoStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Dorreto.xaml", UriKind.Relative);
    }
}
