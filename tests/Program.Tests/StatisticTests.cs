using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.Terminal.Modules;
using Statistic;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The statistics manager on the real database layer, called as the program's callers call it.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class StatisticTests : IDisposable
    {
        private readonly TestTerminal _terminal = new TestTerminal(5153);

        private readonly TerminalDbLayer _layer;

        private readonly StatisticsManager _manager;

        public StatisticTests()
        {
            // xunit builds a new instance for every test, so each test gets a freshly opened
            // layer.
            _layer = _terminal.Open();
            _manager = new StatisticsManager(_layer);
        }

        public void Dispose()
        {
            _terminal.Dispose();
        }

        [Fact]
        public void Two_events_of_a_per_day_type_without_object_are_one_row_of_count_two()
        {
            // Stored as the server's statistics command stores it: counted per day (2), not by object.
            _layer.UpdateStatisticsTypes(new List<StatisticType> { new StatisticType { StatisticTypeID = (int)StatisticTypes.CountClick, GroupPeriodType = 2 } });

            // Grouped per day, the object ids 101 and 102 do not split the count into separate
            // rows.
            _manager.Add(StatisticTypes.CountClick, 101);
            _manager.Add(StatisticTypes.CountClick, 102);

            Assert.Equal(2, Assert.Single(_layer.StatisticsToSend).StatisticCount);
        }

        [Fact]
        public void Three_payments_counted_for_two_services_give_two_and_one()
        {
            var ids = new List<int>();
            // The callback receives the id of the row just added, so ids[0] belongs to service 101
            // and ids[1] to service 102.
            _manager.AddServiceStatistic(101, addedStatistic: ids.Add);
            _manager.AddServiceStatistic(102, addedStatistic: ids.Add);

            // ids[0] appears twice, so service 101 gets 2 payments and 102 gets 1.
            _manager.IncreaseNumberOfPayments(new[] { ids[0], ids[1], ids[0] });

            // The query result is CSV text: a quoted header row, then quoted values, each row
            // ending with Environment.NewLine.
            Assert.Equal("\"serv_id\",\"number_of_transactions\"" + Environment.NewLine + "\"101\",\"2\"" + Environment.NewLine + "\"102\",\"1\"" + Environment.NewLine,
                         _layer.ExecuteSelectQuery("SELECT serv_id, number_of_transactions FROM SERVICES_STATISTIC ORDER BY serv_id"));
        }
    }
}
