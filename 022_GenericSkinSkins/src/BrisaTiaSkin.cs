namespace GenericSkin.Skins
{
    using System;

    /// <summary>
    /// Plain theme on SkinBase defaults; BrisaTiaLightSkin derives from it.
    /// </summary>
    public class BrisaTiaSkin : SkinBase
    {
        public override string Name => "BrisaTia";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/BrisaTia.xaml", UriKind.Relative);
    }
}
