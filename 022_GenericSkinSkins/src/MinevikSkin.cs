namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    /// <summary>
    /// Current Minevik theme; MinevikSkinOld reports the same Name with another start page.
    /// </summary>
    public class MinevikSkin : SkinBase
    {
        public override string Name => "Minevik";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Minevik.xaml", UriKind.Relative);
    }
}
