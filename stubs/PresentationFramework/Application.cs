// Stand-in for System.Windows.Application and StartupEventArgs of WPF's PresentationFramework (not in
// Mono): lets the program's App class load under test, so its static set-up can run; nothing starts,
// so there is no current application.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;

        protected virtual void OnStartup(StartupEventArgs e)
        {
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }
}
