/*
 * Contract for a settings layer applied above a skin: a name plus a resource dictionary.
 */
namespace GenericSkin.Interfaces
{
    using System;

    public interface ISettingAboveSkin
    {
        string Name { get; }
        Uri ResourceDictionaryUri { get; }
    }
}
