namespace Interfaces.Event.Dialog
{
    /// <summary>
    /// How a dialog window was closed.
    /// </summary>
    public enum DialogResult
    {
        OK,
        Ok = OK,
        Cancel,
        Accept,
        Reject
    }
}
