using System;

namespace Dispatcher.Helpers.UI
{
    /// <summary>
    /// Carries the start-up messages to the splash screen: App listens while the splash screen is shown.
    /// </summary>
    public static class LoaderPrintMessageHelper
    {
        public static event EventHandler<LoaderPrintMessageEventArgs> PrintLoaderMessage;
    }
}
