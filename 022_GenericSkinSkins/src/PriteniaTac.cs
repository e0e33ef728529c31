namespace GenericSkin.Skins
{
    using System;

    public class PriteniaTac : SkinBase
    {
        public override string Name => "PriteniaTac";
        public override string StartPage => "PriteniaStartPage";
        /// <summary>
        /// Identification skin with the same start page and header settings as PriteniaSkin, but
        /// other resources.
        /// </summary>
        public override bool IsIdentity => true;
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/PriteniaTac.xaml", UriKind.Relative);
        public override bool ShowHeaderForSkin => true;
    }
}
