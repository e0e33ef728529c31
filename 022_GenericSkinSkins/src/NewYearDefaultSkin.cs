namespace GenericSkin.Skins
{
    using System;

    public class NewYearDefaultSkin : SkinBase
    {
        public override string Name => "NewYearDefault";
        /// <summary>
        /// The resource file is NewYear.xaml, not NewYearDefault.xaml; the URI must match the XAML
        /// file name in the assembly.
        /// </summary>
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/NewYear.xaml", UriKind.Relative);

        /// <summary>
        /// Есть ли в скине гирлянды для анимации
        /// </summary>
        public override bool GarlandsAnimationsIsEnabled => true;
    }
}
