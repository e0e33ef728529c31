using System.Windows.Input;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.StartPages
{
    /// <summary>
    /// Start page of the Subway skin (its StartPage). A touch anywhere opens the services page.
    /// </summary>
    public partial class SubwayStart
    {
        public SubwayStart()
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
