namespace GenericSkin.Skins
{
    using System;

    /// <summary>
    /// Inherits BrisaTiaSkin, which adds nothing to SkinBase, so only the name and resources
    /// change.
    /// </summary>
    public class BrisaTiaLightSkin : BrisaTiaSkin
    {
        public override string Name => "BrisaTiaLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/BrisaTiaLight.xaml", UriKind.Relative);
    }
}
