namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    /// <summary>
    /// Festive Velritro theme that turns on garlands; general animations stay at the base default
    /// of on.
    /// </summary>
    public class NewYearVelritroSkin : SkinBase
    {
        public override string Name => "NewYearVelritro";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/NewYearVelritro.xaml", UriKind.Relative);

        /// <summary>
        /// Есть ли в скине гирлянды для анимации
        /// </summary>
        public override bool GarlandsAnimationsIsEnabled => true;
    }
}
