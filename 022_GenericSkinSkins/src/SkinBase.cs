/*
 * Common root of the skin classes: subclasses must give a name and a resource dictionary, and may
 * override the virtual defaults for start page, identity, animations, header, garlands and section
 * UIDs.
 */
namespace GenericSkin.Skins
{
    using GenericSkin.Interfaces;
    using System;

    public abstract class SkinBase : ISkin
    {
        public abstract string Name { get; }
        public abstract Uri ResourceDictionaryUri { get; }

        /// <summary>
        /// ToString returns Name, so skins that share a Name, such as MinevikSkin and
        /// MinevikSkinOld, print the same.
        /// </summary>
        public override string ToString() => Name;

        public virtual string StartPage => "Services";
        public virtual bool IsIdentity => false;
        public virtual bool AnimationsEnabled => true;
        public virtual int UiStartUid => 200;
        public virtual bool ShowHeaderForSkin => false;
        public virtual bool GarlandsAnimationsIsEnabled => false;
        public virtual int InfoPsTgBotUid => 2415;
        public virtual int InfoPsTgBotAddressUid => 2414;
        public virtual int InfoPsTgBotQRAddressUid => 3032;
        public virtual int InfoPsPayStatusQRAddressUid => 3031;
    }
}
