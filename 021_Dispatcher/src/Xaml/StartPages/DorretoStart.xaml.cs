using System.Windows.Input;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.StartPages
{
    /// <summary>
    /// Start page of the Dorreto skin (its StartPage). A touch anywhere opens the services page.
    /// </summary>
    public partial class DorretoStart
    {
        public DorretoStart()
        {
            InitializeComponent();
            ShowTimer = false;
        }

        private void StartMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIDispatcher.LoadServicesPage();
        }
    }
}
