/*
 * Mono push identification page. It pauses the dispatcher timer, runs its own TimerControl and
 * creates a MonoPushPoller with the kiosk push polling interval. When the page timer times out,
 * the dispatcher timer is restarted. Unloading stops the control timer, detaches both handlers and
 * disposes the poller.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.Base;

namespace Dispatcher.Xaml.PhoneNumberVerification.MonoPushIdentification
{
    public partial class MonoPushIdentification : BasePushIdentificationPage
    {
        public override string PageArea => "PhoneNumberVerification";

        public MonoPushIdentification()
        {
            InitializeComponent();
            if (ClientServiceContext.AllVariables.HasVariable("is_questionnaire_push", "1"))
            {
                // The flag is removed right after use, so a later page load does not apply the
                // header override again.
                ClientServiceContext.OverrideUids["MonoPushGifHeader"] = 2818;
                ClientServiceContext.AllVariables.Remove("is_questionnaire_push");
            }
            UIDispatcher.StopTimer();
            PushPoller = new MonoPushPoller(PushPollingInterval, ModuleContext.ConnectionManager.PollerServices);
            Unloaded += MonoPushIdentificationUnloaded;
            TimerControl.Timeout += TimerControlTimeout;
            TimerControl.Start();
        }

        private void TimerControlTimeout(object sender, EventArgs e)
        {
            UIDispatcher.StartTimer();
        }

        private void MonoPushIdentificationUnloaded(object sender, RoutedEventArgs e)
        {
            TimerControl.Stop();
            TimerControl.Timeout -= TimerControlTimeout;
            Unloaded -= MonoPushIdentificationUnloaded;
            ((IDisposable)PushPoller)?.Dispose();
        }
    }
}
