/*
 * Festive counterpart of the BIZ skin that derives from SkinBase rather than BizSkin, so it sets
 * the header flag itself; its own override also turns on the garlands.
 */
namespace GenericSkin.Skins
{
    using System;

    public class NewYearBizSkin : SkinBase
    {
        public override string Name => "NewYearBiz";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/NewYearBiz.xaml", UriKind.Relative);
        public override bool ShowHeaderForSkin => true;

        /// <summary>
        /// Есть ли в скине гирлянды для анимации
        /// </summary>
        public override bool GarlandsAnimationsIsEnabled => true;
    }
}
