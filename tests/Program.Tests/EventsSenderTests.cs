using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Statistic;
using Interfaces.DB;
using Interfaces.Event;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Program.Tests
{
    [Collection("Terminal")]
    public class EventsSenderTests
    {
        /// <summary>
        /// Archive key for the event route. Its archived bodies are lists of EventLog, and Received
        /// and the sent-event checks flatten them with SelectMany.
        /// </summary>
        private const string NewEventLogPath = "/v1.0/Kiosk/Event/NewEventLog/Zip";
        private readonly TerminalFixture _terminal;
        private readonly IDBKioskEventManager _events;

        public EventsSenderTests(TerminalFixture terminal)
        {
            _terminal = terminal;
            // Unsent reads the EventLogs of this manager to see which events still wait locally.
            _events = terminal.Resolve<IDBKioskEventManager>();
            // The connection check of ConnectionManager has found the server.
            terminal.ConnectionManager.IsConnected = true;
        }

        [Fact]
        public void EventsInTheDatabaseReachTheServerAndAreMarkedSent()
        {
            // The Guid makes the text unique, so Received and Unsent match only this test's row.
            var text = "sent " + Guid.NewGuid();
            _events.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction, text);

            using (var sender = new EventsSender.EventsSender())
            {
                sender.Initialize();
                // An event counts as sent only when both hold: the server archived it, and the
                // local log no longer has it.
                Assert.True(WaitFor(() => Received(text) && !Unsent(text)));
            }

            // Single fails if the event reached the server twice or not at all.
            var sent = _terminal.Server.Archived<List<EventLog>>(NewEventLogPath).SelectMany(x => x).Single(e => e.BinData == text);
            Assert.Equal((int)EventCode.UserAction, sent.EventID);
            Assert.Equal((int)EventSource.Dispatcher, sent.EventSourceID);
        }

        [Fact]
        public void EventsThatTheServerRefusesStayToBeSentAgain()
        {
            var text = "refused " + Guid.NewGuid();
            _events.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction, text);

            // Every request now gets a 500 answer. Finally puts the server back even if the sender
            // throws, because later tests share this server.
            _terminal.Server.FailWith = HttpStatusCode.InternalServerError;
            try
            {
                using (var sender = new EventsSender.EventsSender())
                {
                    sender.Initialize();
                    // The forced send meets the refusing server, and disposing the sender right
                    // after ends its work.
                    sender.ForceSendEventsToServer();
                }
            }
            finally
            {
                _terminal.Server.FailWith = null;
            }

            // Refused lists the paths that were answered with the failure status.
            Assert.Contains(NewEventLogPath, _terminal.Server.Refused);
            Assert.False(Received(text));
            Assert.True(Unsent(text));

            // A new sender, with the server working again, picks up the row that stayed in the
            // local log.
            using (var sender = new EventsSender.EventsSender())
            {
                sender.Initialize();
                Assert.True(WaitFor(() => Received(text) && !Unsent(text)));
            }
        }

        [Fact]
        public void SurveyVotesAndAClosedKioskLockAreSentOnceAndTheNextPassSendsNone()
        {
            var survey = Guid.NewGuid().ToString();
            var votes = _terminal.Resolve<IDBSurveyManager>();
            votes.SaveSurveyVote(new SurveyVoteData { SurveyAnswerGuid = survey, SurveyQuestionId = 1, SurveyAnswerId = 2 });
            votes.SaveSurveyVote(new SurveyVoteData { SurveyAnswerGuid = survey, SurveyQuestionId = 2, SurveyAnswerId = 5 });
            var locks = _terminal.Resolve<IDBKioskLockManager>();
            // A random id from 1 upwards keeps this lock apart from rows of other runs in the
            // shared database.
            long lockId = new Random().Next(1, int.MaxValue);
            locks.InsertKioskLock(lockId, 101);
            locks.MarkKioskLockNeedToClose(lockId);

            using (var sender = new EventsSender.EventsSender())
            {
                sender.Initialize();
                // Both votes of this survey and the one lock must reach the server before the
                // first sender stops.
                Assert.True(WaitFor(() => SentVotes(survey).Length == 2 && SentLocks(lockId) == 1));
            }
            // A sender stopped at once still runs its first pass to the end.
            using (var sender = new EventsSender.EventsSender())
                sender.Initialize();
            // Two distinct answer guids and exactly two votes show that the second sender's pass
            // sent no vote again.
            Assert.Equal(2, SentVotes(survey).Select(v => v.AnswerGuid).Distinct().Count());
            Assert.Equal(2, SentVotes(survey).Length);
            Assert.Equal(1, SentLocks(lockId));
        }

        [Fact]
        public void AForcedSendBeforeTheSenderStartsLeavesTheEventsToItsFirstPass()
        {
            var text = "early " + Guid.NewGuid();
            _events.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction, text);

            using (var sender = new EventsSender.EventsSender())
            {
                // The forced send comes before Initialize; the event must still go out through the
                // first pass.
                sender.ForceSendEventsToServer();
                sender.Initialize();
                Assert.True(WaitFor(() => Received(text) && !Unsent(text)));
            }
        }

        [Fact]
        public void AForcedSendWhileThePassIsSendingSendsEachEventOnce()
        {
            var text = "once " + Guid.NewGuid();
            _events.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction, text);

            var pause = new PauseBeforeSendingEvents();
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            var logger = (Logger)hierarchy.GetLogger("EventsSender");
            // The previous Configured value is kept so that finally can restore it.
            var configured = hierarchy.Configured;
            hierarchy.Configured = true;
            logger.AddAppender(pause);
            try
            {
                using (var sender = new EventsSender.EventsSender())
                {
                    sender.Initialize();
                    // The background pass has read the event and is about to send it.
                    Assert.True(pause.Reached.WaitOne(TimeSpan.FromSeconds(30)));
                    sender.ForceSendEventsToServer();
                    // Lets the held pass go on, so its send and the forced send can overlap.
                    pause.Release.Set();
                    Assert.True(WaitFor(() => Received(text) && !Unsent(text)));
                }
            }
            finally
            {
                // Set again in case an assertion failed before the release, so the held thread
                // does not stay waiting.
                pause.Release.Set();
                logger.RemoveAppender(pause);
                hierarchy.Configured = configured;
            }

            // Assert.Single checks across all archived requests that the event reached the server
            // exactly once.
            Assert.Single(_terminal.Server.Archived<List<EventLog>>(NewEventLogPath).SelectMany(x => x), e => e.BinData == text);
        }

        /// <summary>
        /// Holds the sender's own thread once, where it logs that it sends the events it has read, until released.
        /// </summary>
        private sealed class PauseBeforeSendingEvents : IAppender
        {
            public ManualResetEvent Reached { get; } = new ManualResetEvent(false);

            public ManualResetEvent Release { get; } = new ManualResetEvent(false);

            public string Name { get; set; }

            public void Close()
            {
            }

            public void DoAppend(LoggingEvent loggingEvent)
            {
                // Only the thread named EventsSender and only this message count.
                // Reached.WaitOne(0) checks without blocking, so only the first matching event
                // holds the thread and later ones pass straight through.
                if (Thread.CurrentThread.Name == "EventsSender" && loggingEvent.RenderedMessage.StartsWith("Отправка событий") && !Reached.WaitOne(0))
                {
                    Reached.Set();
                    // The held thread resumes when the test sets Release, or after 30 seconds.
                    Release.WaitOne(TimeSpan.FromSeconds(30));
                }
            }
        }

        private SurveyVoteData[] SentVotes(string survey)
        {
            // Counts only votes whose SurveyAnswerGuid is this test's survey guid.
            return _terminal.Server.Archived<List<SurveyVoteData>>("/v1.0/Kiosk/Event/SaveVotingStatistic/Zip").SelectMany(x => x).Where(v => v.SurveyAnswerGuid == survey).ToArray();
        }

        private int SentLocks(long lockId)
        {
            // Counts this lock id across all archived lock lists; 1 means it was sent exactly
            // once.
            return _terminal.Server.Archived<List<KioskLosk>>("/v1.0/Kiosk/Event/NotClosedKioskLocks/Zip").SelectMany(x => x).Count(l => l.kioskLockId == lockId);
        }

        private bool Received(string text)
        {
            return _terminal.Server.Archived<List<EventLog>>(NewEventLogPath).SelectMany(x => x).Any(e => e.BinData == text);
        }

        private bool Unsent(string text)
        {
            // The event is still in the local log, so it is still waiting to be sent.
            return _events.EventLogs.Any(e => e.BinData == text);
        }

        /// <summary>
        /// Also used by other test classes.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Polls every 100 ms for up to 30 seconds.
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            // A last check after the time is up, so a condition that turned true during the final
            // sleep still counts.
            return condition();
        }
    }
}
