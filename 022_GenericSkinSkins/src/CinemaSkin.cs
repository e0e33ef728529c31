namespace GenericSkin.Skins
{
    using System;

    public class CinemaSkin : SkinBase
    {
        public override string Name => "Cinema";
        /// <summary>
        /// The start page lies under Bratavex, not under a folder named after this skin.
        /// </summary>
        public override string StartPage => "Bratavex/BratavexStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Cinema.xaml", UriKind.Relative);
    }
}
