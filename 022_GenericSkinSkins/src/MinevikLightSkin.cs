namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    /// <summary>
    /// Derives from SkinBase, not MinevikSkin; only the name and resources are set.
    /// </summary>
    public class MinevikLightSkin : SkinBase
    {
        public override string Name => "MinevikLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/MinevikLight.xaml", UriKind.Relative);
    }
}
