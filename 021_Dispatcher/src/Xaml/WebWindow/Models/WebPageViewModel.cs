using System;
using System.Windows.Navigation;
using Dispatcher.Context;
using Dispatcher.Controls;
using Interfaces;
using Utilities;

namespace Dispatcher.Xaml.WebWindow.Models
{
    /// <summary>
    /// View model of the web page: the address the browser shows, the connection watch that
    /// sends the client back when the kiosk goes offline, and what the page's scripts ask through
    /// the bridge: the return to the payment menu (the services page), the charity menu (the
    /// program has no other menu for it, so the same services page) and the printing of a check.
    /// </summary>
    public class WebPageViewModel : PageVM
    {
        private readonly HtmlBridge _bridge;

        public WebPageViewModel(HtmlBridge bridge)
        {
            _bridge = bridge;
            _bridge.ReturnToServicesClicked += ReturnToServices;
            _bridge.InsertCharityClicked += ReturnToServices;
            _bridge.PrintCheckClicked += (sender, args) => ModuleContext.PaymentsReceiver.PrintCheck(args.Check);
            ModuleContext.ConnectionManager.ConnectionBroken += (sender, args) => OnConnectionLost();
        }

        /// <summary>Raised when the connection is broken while the web page is in use.</summary>
        public event EventHandler ConnectionLost;

        /// <summary>The address of the current service's web page (its "Url" parameter).</summary>
        public string SourceUrl => DependencyManager.Resolve<IServiceParametersProvider>().GetValue<string>("Url");

        /// <summary>
        /// Without a connection no page can be loaded: the navigation is cancelled and the client
        /// is sent back.
        /// </summary>
        public void BrowserOnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!ModuleContext.ConnectionManager.IsConnected)
            {
                e.Cancel = true;
                OnConnectionLost();
            }
        }

        private static void ReturnToServices(object sender, EventArgs e)
        {
            ModuleContext.UiManager.LoadServicesPage();
        }

        private void OnConnectionLost()
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }
    }
}
