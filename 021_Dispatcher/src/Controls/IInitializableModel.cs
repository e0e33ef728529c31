namespace Dispatcher.Controls
{
    /// <summary>
    /// A page model that fills the page's fields when the page is loaded (Page.InitializeOnLoad).
    /// </summary>
    public interface IInitializableModel
    {
        void Initialize();
    }
}
