/*
 * Hosts one embedded WebBrowser, script bridge and view model. All three are static and created on
 * first use, so every WebStart instance shares them. The static constructor calls
 * FixBrowserVersion and then wires the browser once: its source binds to SourceUrl, script errors
 * are hidden, the bridge becomes its scripting object and navigation goes to the view model. Each
 * instance shows the browser in its grid, hides it while the timeout timer is shown, and detaches
 * on unload, on a return-to-services or charity click, or on a lost connection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dispatcher.Helpers;
using Dispatcher.Xaml.WebWindow.Models;
using Utilities;
using Dispatcher.Xaml.WebWindow.Helpers;

namespace Dispatcher.Xaml.WebWindow
{
    public partial class WebStart : IDisposable
    {
        private static WebBrowser _browserWindow;
        private static HtmlBridge _bridge;
        private static WebPageViewModel _viewModel;

        static WebStart()
        {
            WebBrowserHelper.FixBrowserVersion();
            InitializeBrowser();
        }

        public WebStart()
        {
            InitializeComponent();

            // A WPF element can have only one logical parent, so the previous page must already
            // have removed the browser; PreparePageToDelete and Dispose perform that removal.
            BrowserGrid.Children.Add(BrowserWindow);
            UIDispatcher.MainWindow.TimerTimeout.TimerShowed += TimerTimeout_TimerShowed;
            UIDispatcher.MainWindow.TimerTimeout.TimerStarted += TimerTimeout_TimerStarted;

            DataContext = ViewModel;

            Bridge.ReturnToServicesClicked += PreparePageToDelete;
            Bridge.InsertCharityClicked += PreparePageToDelete;
            ViewModel.ConnectionLost += OnConnectionLost;
        }

        private void TimerTimeout_TimerStarted(object sender, EventArgs e)
        {
            BrowserWindow.Visibility = Visibility.Visible;
        }

        private void TimerTimeout_TimerShowed(object sender, EventArgs e)
        {
            // Hides the browser while the timeout timer is shown and makes it visible again when
            // the timer starts.
            BrowserWindow.Visibility = Visibility.Hidden;
        }

        protected override void OnPageUnloaded()
        {
            PreparePageToDelete(this, EventArgs.Empty);
            UIDispatcher.MainWindow.TimerTimeout.TimerShowed -= TimerTimeout_TimerShowed;
            UIDispatcher.MainWindow.TimerTimeout.TimerStarted -= TimerTimeout_TimerStarted;
            base.OnPageUnloaded();
        }

        private void OnConnectionLost(object sender, EventArgs eventArgs)
        {
            // A lost connection is handled like a script's return call, which raises
            // ReturnToServicesClicked so the page detaches.
            Bridge.ReturnToPaymentMenu();
        }

        /// <summary>
        /// This can run more than once, for example after a bridge click and again on unload;
        /// removing handlers that are already gone has no effect.
        /// </summary>
        private void PreparePageToDelete(object sender, EventArgs eventArgs)
        {
            Bridge.ReturnToServicesClicked -= PreparePageToDelete;
            Bridge.InsertCharityClicked -= PreparePageToDelete;
            ViewModel.ConnectionLost -= OnConnectionLost;
            BrowserGrid.Children.Remove(BrowserWindow);
            DataContext = null;
        }

        private static WebBrowser BrowserWindow => _browserWindow ?? (_browserWindow = new WebBrowser());
        private static HtmlBridge Bridge => _bridge ?? (_bridge = new HtmlBridge());
        /// <summary>
        /// The view model is built with the bridge, so creating it first also creates the bridge.
        /// </summary>
        private static WebPageViewModel ViewModel => _viewModel ?? (_viewModel = new WebPageViewModel(Bridge));

        private static void InitializeBrowser()
        {
            // The binding has no explicit source, so it resolves against the DataContext the
            // browser inherits from the hosting page, which each constructor sets to the shared
            // view model.
            BrowserWindow.SetBinding(BindableSourcePropertyHelper.BindableSourceProperty, new Binding("SourceUrl"));
            WebBrowserHelper.HideScriptErrors(BrowserWindow, true);
            BrowserWindow.ObjectForScripting = Bridge;
            BrowserWindow.Navigating += ViewModel.BrowserOnNavigating;
        }

        public void Dispose()
        {
            BrowserGrid.Children.Remove(BrowserWindow);
            DataContext = null;
        }
    }
}
