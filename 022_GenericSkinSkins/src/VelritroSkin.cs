namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    /// <summary>
    /// Plain theme on SkinBase defaults; NewYearVelritroSkin is a separate class, not a subclass.
    /// </summary>
    public class VelritroSkin : SkinBase
    {
        public override string Name => "Velritro";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Velritro.xaml", UriKind.Relative);
    }
}
