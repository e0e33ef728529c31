using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using log4net;
using Microsoft.Win32;

namespace Dispatcher.Xaml.WebWindow.Helpers
{
    /// <summary>
    /// Settings of the embedded Internet Explorer browser.
    /// </summary>
    public static class WebBrowserHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("WebBrowserHelper");

        private const string BrowserEmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>IE 11 edge mode.</summary>
        private const int BrowserEmulationVersion = 11001;

        /// <summary>
        /// The embedded browser runs in IE 7 mode unless the program is listed under
        /// FEATURE_BROWSER_EMULATION: lists it with the IE 11 mode for the current user.
        /// </summary>
        public static void FixBrowserVersion()
        {
            try
            {
                var appName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                using (var key = Registry.CurrentUser.CreateSubKey(BrowserEmulationKey))
                {
                    key?.SetValue(appName, BrowserEmulationVersion, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Не вдалося встановити режим браузера", ex);
            }
        }

        /// <summary>
        /// Turns the script error dialogs of the browser off (hide) or on, through the Silent
        /// property of its ActiveX object.
        /// </summary>
        public static void HideScriptErrors(WebBrowser browser, bool hide)
        {
            var comWebBrowserField = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            var comWebBrowser = comWebBrowserField?.GetValue(browser);
            if (comWebBrowser == null)
            {
                // The ActiveX object is made on the first navigation: the setting is made then.
                browser.Navigated += (sender, args) => HideScriptErrors(browser, hide);
                return;
            }

            comWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, comWebBrowser, new object[] { hide });
        }
    }
}
