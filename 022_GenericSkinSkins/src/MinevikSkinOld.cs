namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class MinevikSkinOld : SkinBase
    {
        /// <summary>
        /// Same Name as MinevikSkin; the two differ in start page and in the resource file
        /// MinevikOld.xaml.
        /// </summary>
        public override string Name => "Minevik";
        public override string StartPage => "Minevik/MinevikStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/MinevikOld.xaml", UriKind.Relative);
        
    }
}
