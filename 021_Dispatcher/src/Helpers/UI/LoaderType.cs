namespace Dispatcher.Helpers.UI
{
    /// <summary>
    /// The splash screen shown while the program starts or stops; the member name is the name of
    /// its picture (resources\...\Initialization.png) and of its video (Initialization.mp4).
    /// </summary>
    public enum LoaderType
    {
        Initialization,
        Deinitialization
    }
}
