/*
 * Light variant of the default look: named DefaultLight, with resources from DefaultLight.xaml and
 * every other setting taken from SkinBase.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public class DefaultLightSkin : SkinBase
    {
        public override string Name => "DefaultLight";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/DefaultLight.xaml", UriKind.Relative);
    }
}
