using System;

namespace Dispatcher.Helpers.UI
{
    /// <summary>
    /// A line of text for the splash screen (SplashScreenLoader.Message).
    /// </summary>
    public class LoaderPrintMessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
