using System;

namespace Utilities
{
    public static class DispatcherPathProvider
    {
        /// <summary>The folder the dispatcher runs from.</summary>
        public static string AppFolder => AppDomain.CurrentDomain.BaseDirectory;
    }
}
