namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    /// <summary>
    /// Derives from SkinBase, not BrideViaSkin, so it keeps the base bot and status UIDs 2415,
    /// 2414, 3032 and 3031.
    /// </summary>
    public class NewYearBrideViaSkin : SkinBase
    {
        public override string Name => "NewYearBrideVia";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/NewYearBrideVia.xaml", UriKind.Relative);

        /// <summary>
        /// Есть ли в скине гирлянды для анимации
        /// </summary>
        public override bool GarlandsAnimationsIsEnabled => true;
    }
}
