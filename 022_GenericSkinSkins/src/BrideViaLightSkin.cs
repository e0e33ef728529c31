namespace GenericSkin.Skins
{
    using System;

    /// <summary>
    /// Inherits BrideViaSkin, so it also uses the bot and status UIDs 3033 to 3036.
    /// </summary>
    public class BrideViaLightSkin : BrideViaSkin
    {
        public override string Name => "BrideViaLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/BrideViaLight.xaml", UriKind.Relative);
    }
}
