namespace Interfaces.Event.Dialog
{
    /// <summary>
    /// Handler of a dialog's completion: args.Result tells how it was closed.
    /// </summary>
    public delegate void DialogResultEventHandler(object sender, DialogEventArgs args);
}
