using System;
using System.Threading;
using Interfaces.UI;

namespace Utilities
{
    /// <summary>
    /// Holds a command that would disturb a client until the kiosk rests on its default page
    /// with no payment in progress.
    /// </summary>
    public static class DefaultPageWaiter
    {
        /// <param name="uiManager">The UI to watch; null takes the registered one.</param>
        /// <param name="timeoutMinutes">Longest wait; null waits for as long as it takes.</param>
        public static void Wait(IUIManager uiManager = null, int? timeoutMinutes = null)
        {
            var ui = uiManager ?? DependencyManager.Resolve<IUIManager>();
            var deadline = timeoutMinutes.HasValue ? DateTime.Now.AddMinutes(timeoutMinutes.Value) : DateTime.MaxValue;
            while (DateTime.Now < deadline && ((ui != null && !ui.IsDefaultPage) || PaymentProcessing.IsBusy))
                Thread.Sleep(1000);
        }
    }
}
