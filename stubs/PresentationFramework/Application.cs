// Stand-in for System.Windows.Application and StartupEventArgs of WPF's PresentationFramework (not in
// Mono): lets the program's App class load under test, so its static set-up can run; nothing starts.
namespace System.Windows
{
    public class Application
    {
        protected virtual void OnStartup(StartupEventArgs e)
        {
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }
}
