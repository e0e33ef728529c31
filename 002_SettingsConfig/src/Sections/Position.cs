// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// Where a window sits on its monitor. Any position other than Top or Bottom is centered.
    /// </summary>
    public enum Position
    {
        Top,
        Bottom,
        Center
    }
}
