/*
 * Skin named Default whose resources come from Generic.xaml, not from a file named Default.xaml.
 */
namespace GenericSkin.Skins
{
    using System;

    public class DefaultSkin : SkinBase
    {
        public override string Name => "Default";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Generic.xaml", UriKind.Relative);
    }
}
