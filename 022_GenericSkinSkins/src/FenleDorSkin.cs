/*
 * FenleDor skin that sets only its name and FenleDor.xaml resources; start page, header,
 * animations and section UIDs all come from SkinBase.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using GenericSkin.Skins;
    using System;

    public class FenleDorSkin : SkinBase
    {
        public override string Name => "FenleDor";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/FenleDor.xaml", UriKind.Relative);
    }
}
