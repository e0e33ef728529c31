namespace Dispatcher.Controls
{
    /// <summary>
    /// A page model that clears the page's data when the page is unloaded (Page.UninitializeOnUnload).
    /// </summary>
    public interface IUninitializableModel
    {
        void Uninitialize();
    }
}
