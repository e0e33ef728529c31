// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// The position the second monitor's window moves to when the main window takes
    /// CurrentPosition.
    /// </summary>
    public class PositionTransition
    {
        public Position CurrentPosition { get; set; }

        public Position TransitionPosition { get; set; }
    }
}
