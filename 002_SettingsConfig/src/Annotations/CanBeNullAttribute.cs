using System;

namespace SettingsConfig.Annotations
{
    /// <summary>
    /// Marks a value that may be null, so callers check it before use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
