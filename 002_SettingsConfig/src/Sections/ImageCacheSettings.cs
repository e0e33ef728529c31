using System;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// Image cache section. No setting of it is read yet, so it holds none.
    /// </summary>
    [Serializable]
    public class ImageCacheSettings
    {
    }
}
