/*
 * Abstract root for settings-above-skin layers; every subclass must supply both a name and a
 * resource dictionary.
 */
namespace GenericSkin.Skins.SettingsAboveSkin
{
    using GenericSkin.Interfaces;
    using System;

    public abstract class SettingAboveSkinBase : ISettingAboveSkin
    {
        public abstract string Name { get; }
        public abstract Uri ResourceDictionaryUri { get; }
    }
}
