/*
 * TAC skin that replaces the SkinBase start section UID of 200 with 2078 for work with a single
 * selected UID.
 */
namespace GenericSkin.Skins
{
    using System;

    public class TacSkin : SkinBase
    {
        public override string Name => "TAC";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/Tac.xaml", UriKind.Relative);

        public override int UiStartUid => 2078;
    }
}
