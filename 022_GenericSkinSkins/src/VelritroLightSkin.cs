namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    /// <summary>
    /// Derives from SkinBase directly, so changes to VelritroSkin do not reach it.
    /// </summary>
    public class VelritroLightSkin : SkinBase
    {
        public override string Name => "VelritroLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/VelritroLight.xaml", UriKind.Relative);
    }
}
