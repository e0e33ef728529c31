/*
 * Shows a push-identification page backed by a MelsaTia poller, built from the page's polling
 * interval and the connection manager's poller services. It also starts the countdown control,
 * whose timeout restarts the dispatcher's timer. Unloading stops the countdown, detaches both
 * handlers and disposes the poller. The poller adds nothing to its base, so whatever request the
 * base produces is used unchanged.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia;

namespace Dispatcher.Xaml.PhoneNumberVerification.MelsaTiaPushIdentification
{
	/// <summary>
	/// Interaction logic for MelsaTiaPushIdentification.xaml
	/// </summary>
	public partial class MelsaTiaPushIdentification
	{
		public override string PageArea => "PhoneNumberVerification";

		public MelsaTiaPushIdentification()
		{
			InitializeComponent();

			PushPoller = new MelsaTiaPushPoller(PushPollingInterval, ModuleContext.ConnectionManager.PollerServices);

			Unloaded += MelsaTiaPushIdentificationUnloaded;
			TimerControl.Timeout += TimerControlTimeout;
			TimerControl.Start();
		}

        private void TimerControlTimeout(object sender, EventArgs e)
        {
            UIDispatcher.StartTimer();
        }

        private void MelsaTiaPushIdentificationUnloaded(object sender, RoutedEventArgs e)
		{
			TimerControl.Stop();
			TimerControl.Timeout -= TimerControlTimeout;
        	Unloaded -= MelsaTiaPushIdentificationUnloaded;
			PushPoller?.Dispose();
		}
	}

    public class MelsaTiaPushPoller : BasePushPoller<MelsaTiaPushRequest, MelsaTiaPushResponse>
    {
        public MelsaTiaPushPoller(int interval, Interfaces.Network.Clients.IPollerService<MelsaTiaPushRequest, MelsaTiaPushResponse> pollerService)
            :base(interval, pollerService)
        {
        }
    }
}
