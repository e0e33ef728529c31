namespace Interfaces.UI.Animation
{
    /// <summary>
    /// Side of the window an on-screen keyboard opens at. None leaves the choice to the keyboard.
    /// </summary>
    public enum Orientation
    {
        None,
        Top,
        Bottom
    }
}
