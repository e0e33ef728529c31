using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.DB;
using Utilities.Evaluation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Asking clients to rate the kiosk (TerminalEvaluationHelper over the terminal database):
    /// every client served is counted, the evaluation is asked once the count reaches its
    /// interval, and the answer is stored for sending.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class DispatcherEvaluationTests : IDisposable
    {
        private readonly TestContainer _container = new TestContainer();

        private readonly TestTerminal _terminal = new TestTerminal(5150);

        private readonly TerminalDbLayer _layer;

        public DispatcherEvaluationTests()
        {
            _layer = _terminal.Open();
            // Registered in the test's container, so the static helper reads and writes this
            // test's database.
            _container.Add<IDBTerminalEvaluations>(_layer);
        }

        public void Dispose()
        {
            _container.Dispose();
            _terminal.Dispose();
            // The helper is static: it is reloaded once this test's container is gone, so the next
            // test does not start from this one's state.
            TerminalEvaluationHelper.Reload();
        }

        [Fact]
        public void Every_second_client_is_asked_and_the_answer_is_stored()
        {
            _layer.UpdateEvaluationConfig(new List<EvaluationConfig>
            {
                new EvaluationConfig { RatingType = 1, IntervalBetweenClients = 2, IsEnabled = true }
            });
            // The helper keeps the config loaded earlier; only Reload reads the rows just written.
            TerminalEvaluationHelper.Reload();
            var asked = new List<int>();
            Func<TerminalEvaluationConfig, bool> show = config => { asked.Add(config.RatingType); return true; };

            TerminalEvaluationHelper.IncreaseClientCount();
            // Interval 2: after one client nothing is due, after the second the evaluation is
            // asked.
            Assert.False(TerminalEvaluationHelper.ShowNextEvaluation(show));

            TerminalEvaluationHelper.IncreaseClientCount();
            Assert.True(TerminalEvaluationHelper.ShowNextEvaluation(show));
            Assert.Equal(new[] { 1 }, asked);
            TerminalEvaluationHelper.CompleteEvaluation("5", "101");

            var rating = Assert.Single(_layer.GetRatingToSent());
            Assert.Equal(1, rating.RatingType);
            Assert.Equal("5", rating.Data);
            Assert.Equal("101", rating.ClientData);
            // Asking started a new period: the next client is not asked again.
            TerminalEvaluationHelper.IncreaseClientCount();
            Assert.False(TerminalEvaluationHelper.ShowNextEvaluation(show));
        }

        [Fact]
        public void An_evaluation_limited_by_days_waits_for_them_and_no_answer_is_stored_without_one_asked()
        {
            _layer.UpdateEvaluationConfig(new List<EvaluationConfig>
            {
                new EvaluationConfig { RatingType = 2, IntervalBetweenClients = 1, IntervalByDays = 3, IsEnabled = true }
            });
            TerminalEvaluationHelper.Reload();

            TerminalEvaluationHelper.IncreaseClientCount();
            // Its period started today, so three days have not passed yet.
            Assert.False(TerminalEvaluationHelper.ShowNextEvaluation(config => true));
            // A period started three days back with its one client counted is due.
            var config3DaysOld = new TerminalEvaluationConfig { IsEnabled = true, CientIntervalCounter = 1, IntervalBetweenClients = 1, IntervalByDays = 3, StartTime = DateTime.Now.AddDays(-3) };
            Assert.True(TerminalEvaluationHelper.IsDue(config3DaysOld, DateTime.Now));

            // Nothing was asked, so completing stores no answer.
            TerminalEvaluationHelper.CompleteEvaluation("1", null);
            Assert.Empty(_layer.GetRatingToSent());
        }
    }
}
