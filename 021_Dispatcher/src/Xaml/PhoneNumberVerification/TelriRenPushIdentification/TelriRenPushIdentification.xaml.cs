/*
 * Follows the same flow as the other push-identification pages, using a TelriRen poller, except
 * that the dispatcher's timer is stopped when the page is built. That timer stays stopped until
 * the countdown control's timeout restarts it. Unloading stops the countdown, detaches both
 * handlers and disposes the poller.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;

namespace Dispatcher.Xaml.PhoneNumberVerification.TelriRenPushIdentification
{
	/// <summary>
	/// Interaction logic for TelriRenPushIdentification.xaml
	/// </summary>
	public partial class TelriRenPushIdentification
	{
		public override string PageArea => "PhoneNumberVerification";

		public TelriRenPushIdentification()
		{
			InitializeComponent();

			// Stopped before the countdown starts; only TimerControlTimeout restarts it.
			UIDispatcher.StopTimer();

			PushPoller = new TelriRenPushPoller(PushPollingInterval, ModuleContext.ConnectionManager.PollerServices);

			Unloaded += TelriRenPushIdentificationUnloaded;
			TimerControl.Timeout += TimerControlTimeout;
			TimerControl.Start();
		}

        private void TimerControlTimeout(object sender, EventArgs e)
        {
            UIDispatcher.StartTimer();
        }

        private void TelriRenPushIdentificationUnloaded(object sender, RoutedEventArgs e)
		{
			TimerControl.Stop();
			TimerControl.Timeout -= TimerControlTimeout;
        	Unloaded -= TelriRenPushIdentificationUnloaded;
			PushPoller?.Dispose();
		}
	}

    public class TelriRenPushPoller : BasePushPoller<TelriRenPushRequest, TelriRenPushResponse>
    {
        public TelriRenPushPoller(int interval, Interfaces.Network.Clients.IPollerService<TelriRenPushRequest, TelriRenPushResponse> pollerService)
            :base(interval, pollerService)
        {
        }
    }
}
