/*
 * Web skin with a start page under WebWindow and resources from WebWindow.xaml, not from a file
 * named Web.xaml.
 */
namespace GenericSkin.Skins
{
    using System;

    public class WebSkin : SkinBase
    {
        public override string Name => "Web";
        public override string StartPage => "WebWindow/WebStart";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/WebWindow.xaml", UriKind.Relative);
    }
}
