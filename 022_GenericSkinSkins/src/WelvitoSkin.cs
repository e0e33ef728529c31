namespace GenericSkin.Skins
{
    using System;

    public class WelvitoSkin : SkinBase
    {
        public override string Name => "WELVITO";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Welvito.xaml", UriKind.Relative);

        /// <summary>
        /// Header on; WelvitoLightSkin inherits this rather than setting it itself.
        /// </summary>
        public override bool ShowHeaderForSkin => true;
    }
}
