/*
 * Polls a service on a repeating timer: each tick builds a request via GetRequest, sends it
 * through PollerService and hands any response to ReceiveMessage. The timer is stopped during a
 * poll, so polls never overlap, and it restarts afterwards unless the response sets NeedEndPoll.
 * PollProcessEvent is reset while a poll runs, which lets other threads test or wait for
 * completion. Polling starts in the constructor, so the callbacks should be set right after
 * construction.
 */
using System;
using System.Threading;
using System.Timers;
using Interfaces.ClientService;
using Interfaces.Network.Clients;
using log4net;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;
using Garvifen.BusinessObjects.Push;
using Utilities;

namespace Network.Poll
{
    public class BasePoller<Request, Response> : IBasePushPooller, IDisposable where Request : class, IBasePollPushRequest where Response : class, IBasePollPushResponce
    {
        protected static readonly ILog Logger = LogManager.GetLogger("BasePoller");

        /// <summary>
        /// Default wait in milliseconds for WaitPollProcessEvent.
        /// </summary>
        private const int PollProcessTimeout = 35000;

        private System.Timers.Timer _timer;

        private IClientServiceManager _clientServiceManager;
        private IClientServiceContext _clientServiceContext;

        public int Interval { get; protected set; }
        public Action<Response> ReceiveMessage { get; set; }
        public Func<Request> GetRequest { get; set; }
        public IPollerService<Request, Response> PollerService { get; private set; }

        public bool InPollProcess
        {
            // WaitOne(0) tests the event without blocking; an unsignalled event means a poll is
            // running.
            get { return !PollProcessEvent.WaitOne(0); }
        }

        public bool Disposed { get; private set; }
        protected IClientServiceManager ClientServiceManager
        {
            get
            {
                // Resolved on first access and cached after that.
                return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());
            }
        }

        protected IClientServiceContext ClientServiceContext
        {
            get
            {
                return _clientServiceContext ?? (_clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());
            }
        }

        /// <summary>
        /// Starts signalled, meaning idle.
        /// </summary>
        protected ManualResetEvent PollProcessEvent = new ManualResetEvent(true);

        public BasePoller(int interval, IPollerService<Request, Response> pollerService)
        {
            PollerService = pollerService;
            Interval = interval;
            // Interval is in seconds, for example 30 gives 30,000 ms; a zero or negative value
            // makes the Timer constructor throw.
            _timer = new System.Timers.Timer(Interval * 1000) { AutoReset = true };
            _timer.Elapsed += MessagePoll;
            _timer?.Start();
        }

        void MessagePoll(object sender, ElapsedEventArgs e)
        {
            PollProcessEvent.Reset();
            bool needEndPoll = false;
            try
            {
                // Stopping first keeps a slow poll from overlapping the next tick.
                _timer?.Stop();

                IPollerService<Request, Response> pollerService = PollerService;
                // Throws if GetRequest is still unset; the exception is logged and the timer
                // restarts in finally.
                Request request = GetRequest.Invoke();
                if (request == null || Disposed)
                    return;
                // Disposed is checked again after the call, because Dispose may run while the poll
                // is in flight.
                Response responce = pollerService.Poll(request);

                if (responce != null && !Disposed)
                {
                    ReceiveMessage.Invoke(responce);
                    needEndPoll = responce.NeedEndPoll;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
            }
            finally
            {
                // A response with NeedEndPoll leaves the timer stopped, so polling ends until
                // something starts it again.
                if (!needEndPoll)
                {
                    _timer?.Start();
                }
                // Signalled in finally, so waiters are released even after an exception or an
                // early return.
                PollProcessEvent.Set();
            }
        }

        /// <summary>
        /// Returns after the poll finishes or the timeout passes; the caller cannot tell which.
        /// </summary>
        public void WaitPollProcessEvent(int millisecondsTimeout = PollProcessTimeout)
        {
            PollProcessEvent.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// Safe to call more than once. A poll in progress sees Disposed and skips its callbacks.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;
            _timer.Elapsed -= MessagePoll;
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;
            ReceiveMessage = null;
            GetRequest = null;
            PollerService = null;
        }
    }
}
