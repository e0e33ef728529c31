namespace GenericSkin.Skins
{
    using System;

    public class PriteniaSkin : SkinBase
    {
        public override string Name => "Pritenia";
        public override string StartPage => "PriteniaStartPage";
        /// <summary>
        /// Identification skin; PriteniaTac sets the same start page, identity flag and header with
        /// other resources.
        /// </summary>
        public override bool IsIdentity => true;
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Pritenia.xaml", UriKind.Relative);
        public override bool ShowHeaderForSkin => true;
    }
}
