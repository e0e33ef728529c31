/*
 * Polls the server on a timer for a client confirmation message and shows any message text. The
 * timer starts in the constructor. Each tick stops it, queries the message poller service with the
 * current pay id (or the kiosk lock id when the pay id is 0), and restarts it afterwards. StopPoll
 * and the end of a tick share pollLock, so a stop requested during a request is not undone by the
 * restart. A response asking to end polling or to return to the default page also leaves the timer
 * stopped.
 */
using System;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Network.Clients;
using Utilities;
using Utilities.ExtensionHelpers;
using System.Timers;
using log4net;

namespace Dispatcher.Xaml.PhoneNumberVerification.Models
{
    public class MessagePoller : IDisposable
    {
        protected static readonly ILog Logger = LogManager.GetLogger("MessagePoller");
        private IDBKioskData kioskData;
        private Timer timer;
        private int _interval;
        private readonly object pollLock = new object();
        private bool pollStopped;
        private IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());
        public MessagePoller()
        {
            // The kiosk property gives 15 by default, so the timer interval is 15 * 1000 = 15000
            // ms. The same unscaled value is also passed to the message box call.
            _interval = KioskData.GetKioskProperty(KioskPropertyKeys.PollOfServerReplyInterval).GetValueOrDefault(15);
            timer = new Timer(_interval * 1000) { AutoReset = true };
            timer.Elapsed += MessagePoll;
            timer?.Start();
        }

        public void StartPoll()
        {
            lock (pollLock)
            {
                pollStopped = false;
                timer?.Start();
            }
        }

        public void StopPoll()
        {
            lock (pollLock)
            {
                pollStopped = true;
                timer?.Stop();
            }
        }

        private void MessagePoll(object sender, ElapsedEventArgs e)
        {
            bool needEndPoll = false;
            try
            {
                // The timer is stopped for the request so a slow reply cannot overlap the next
                // tick. The finally block restarts it unless ending was requested or StopPoll was called.
                timer?.Stop();
                using (var pollingService = ModuleContext.ConnectionManager.MessagePollerService)
                {
                    // When PayId is 0, the kiosk lock id is sent as the poll id instead.
                    var id = ModuleContext.ClientServiceManager.CurrentItem.PayId == 0
                        ? ModuleContext.ClientServiceManager.CurrentItem.KioskLockId
                        : ModuleContext.ClientServiceManager.CurrentItem.PayId;

                    var response = pollingService.PollClientConfirmationMessage(id);
                    if (response != null)
                    {
                        needEndPoll = response.NeedEndPoll || response.ReturnToDefaultPage;
                        if (!string.IsNullOrEmpty(response.Message))
                        {
                            UIDispatcher.ShowInfoMessageBoxWithTryTranslate(response.Message, _interval, true, response.IsErrorMessage, response.ReturnToDefaultPage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The finally block still restarts the timer, so one
                // failed request does not end polling.
                Logger.Error(ex.Message);
            }
            finally
            {
                lock (pollLock)
                {
                    if (!needEndPoll && !pollStopped)
                    {
                        timer?.Start();
                    }
                }
            }
        }

        public void Dispose()
        {
            timer.Elapsed -= MessagePoll;
            timer?.Stop();
            timer?.Dispose();
            timer = null;
        }
    }
}
