namespace GenericSkin.Skins
{
    using System;

    public class WELRIRIXSkin : SkinBase
    {
        public override string Name => "WELRIRIX";
        /// <summary>
        /// Start page in its own WELRIRIX folder instead of the base "Services".
        /// </summary>
        public override string StartPage => "WELRIRIX/WELRIRIXStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/WELRIRIX.xaml", UriKind.Relative);
    }
}
