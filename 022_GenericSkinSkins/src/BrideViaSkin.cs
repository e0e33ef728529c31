namespace GenericSkin.Skins
{
    using System;

    public class BrideViaSkin : SkinBase
    {
        public override string Name => "BrideVia";
        public override Uri ResourceDictionaryUri => new Uri("/GenericSkin;component/Themes/BrideVia.xaml", UriKind.Relative);

        /// <summary>
        /// Own bot and payment-status UIDs 3033 to 3036 replace the base 2415, 2414, 3032 and 3031,
        /// and BrideViaLightSkin inherits them.
        /// </summary>
        public override int InfoPsTgBotUid => 3033;
        public override int InfoPsTgBotAddressUid => 3034;
        public override int InfoPsTgBotQRAddressUid => 3035;
        public override int InfoPsPayStatusQRAddressUid => 3036;
    }
}
