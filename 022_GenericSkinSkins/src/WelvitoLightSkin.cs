namespace GenericSkin.Skins
{
    using System;

    /// <summary>
    /// Inherits WelvitoSkin, so the header stays on; only the name and resources change.
    /// </summary>
    public class WelvitoLightSkin : WelvitoSkin
    {
        public override string Name => "WELVITOLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/WelvitoLight.xaml", UriKind.Relative);
    }
}
