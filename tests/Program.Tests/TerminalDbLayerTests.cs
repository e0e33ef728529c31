/*
 * Each test gets a new TestTerminal, because xUnit builds a fresh instance per test: the
 * constructor wipes the database folder, fakes the services the layer resolves and installs a
 * certificate for terminal 5150. The test then opens one or more TerminalDbLayer objects on that
 * file, writes through one method and reads back through another. Dispose uninitializes every
 * opened layer, removes the certificate and deletes the folder. ReadDbVersion goes to the file
 * directly with System.Data.SQLite, bypassing the layer, to check what it really stored. Water
 * builds the minimal service 101 that several tests store.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using ClientServices;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.DB;
using Interfaces.Event;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The terminal database layer on its own file: on Linux it lives in the temporary folder
    /// (Dispatcher/Database/terminaldb.db), keyed with the terminal certificate that each test
    /// puts into the current user's store.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class TerminalDbLayerTests : IDisposable
    {
        /// <summary>
        /// Used both as the certificate subject (CN=5150) and as the high 32 bits of the payment
        /// id.
        /// </summary>
        private const int TerminalId = 5150;

        /// <summary>
        /// The file that ReadDbVersion opens and that the damaged-file test overwrites.
        /// </summary>
        private static readonly string DbFile = Path.Combine(TestTerminal.DbFolder, TerminalDbLayer.FileName);

        private readonly TestTerminal _terminal = new TestTerminal(TerminalId);

        /// <summary>
        /// Called by xUnit after each test, so no layer, certificate or database file outlives the
        /// test that made it.
        /// </summary>
        public void Dispose()
        {
            _terminal.Dispose();
        }

        [Fact]
        public void A_new_database_is_created_keyed_brought_up_to_date_and_opened_again()
        {
            // The first layer on a missing file creates, encrypts and versions it inside the
            // constructor.
            var layer = _terminal.Open();

            Assert.False(layer.HasError);
            Assert.True(File.Exists(DbFile));
            // The key comes from the installed certificate's serial number, so a different
            // certificate would not open this file.
            var password = AES.GetEncryptDatabaseKey(Certificates.GetTerminalCertificate().SerialNumber);
            Assert.Equal("111", ReadDbVersion(password));
            // Opening the same file without a password fails, which shows the file is encrypted
            // rather than plain SQLite.
            Assert.Throws<SQLiteException>(() => ReadDbVersion(null));

            // A database left at an older structure is brought up step by step to the newest.
            layer.ExecuteOtherQuery("UPDATE CONFIG SET value = '105' WHERE key = 'dbVersion'");
            // Setting the stored version back to 105 makes the update run all the steps from 105
            // up to 111, and it reports both ends.
            layer.UpdateDbStructure(out var oldVersion, out var newVersion);
            Assert.Equal(105, oldVersion);
            Assert.Equal(111, newVersion);
            Assert.Equal(111, layer.DbVersion);

            // The first layer is closed before a second one opens the same file.
            layer.Uninitialize();
            var reopened = _terminal.Open();

            Assert.False(reopened.HasError);
            Assert.Equal(111, reopened.DbVersion);
            // The event logged when the first layer created the file is read by the second layer,
            // so the log lives in the file and survives reopening.
            Assert.Equal((int)EventCode.ChNoFoundBdCreateNew,
                         reopened.GetLastEvent(EventSource.TerminalDbLayer, EventCode.ChNoFoundBdCreateNew).EventID);
        }

        [Fact]
        public void A_stored_payment_is_read_back_with_its_fields()
        {
            var layer = _terminal.Open();
            var service = new ClientServiceData(new ServiceInfo
            {
                Service = new Service { ServiceID = 101, Activated = true, PayMin = 1m, PayMax = 1000m },
                PayCommissions = new List<Commission>
                {
                    new Commission { ServiceID = 101, CommissionSum = 5m, PaymentMethod = PaymentMethod.Terminal.GetId() }
                }
            })
            {
                // Terminal id in the high half, sequence 7 in the low half: 5150 << 32 | 7 =
                // 22,119,081,574,407.
                PayId = ((long)TerminalId << 32) | 7,
                UserMoneyInput = 100m,
                TotalCashSum = 105m
            };

            // The payment is written open and committed first; only then is it closed with status
            // 3 and a description.
            layer.OpenPayment(service).Commit();
            layer.ClosePayment(service.PayId, 3, "paid");

            var payment = layer.GetPayment(service.PayId);
            Assert.Equal(service.PayId, payment.PayID);
            Assert.Equal(101, payment.ServiceID);
            Assert.Equal(service.PaymentMethod, payment.PayMethodID);
            Assert.Equal(105m, payment.CashAmount);
            // Pay and commission sums are compared with what ClientServiceData computes itself, so
            // the test does not fix their amounts.
            Assert.Equal(service.TotalPaySum, payment.PayAmount);
            Assert.Equal(service.TotalCommSum, payment.CommAmount);
            Assert.Equal(3, payment.StatusCodeId);
            Assert.Equal("paid", payment.PayDesc);
            // Opened with fractional seconds, closed without, both by SQLite's clock.
            Assert.True((payment.TimeClosed.Value - payment.TimeOpened.Value).Duration() < TimeSpan.FromMinutes(1));
            // A closed payment still counts as not sent.
            Assert.Equal(1, layer.AllNotSentPaymentsCount);
        }

        [Fact]
        public void A_commission_rule_stored_again_with_another_sum_leaves_the_new_rule_beside_the_other_bands()
        {
            var layer = _terminal.Open();
            // The same two-band rule set is stored three times, with the flat sum going 5, 3 and
            // then 3 again, so both a changed value and a repeated one are covered.
            foreach (var sum in new[] { 5m, 3m, 3m })
                layer.UpdateServiceData(Water(
                    new Commission { ServiceID = 101, AmountTo = 1000m, CommissionSum = sum, PaymentMethod = PaymentMethod.Cash.GetId() },
                    new Commission { ServiceID = 101, AmountFrom = 1000m, CommissionRate = 0.01m, PaymentMethod = PaymentMethod.Cash.GetId() }), "hash-101");

            var rules = layer.GetServiceInfo(101).PayCommissions;
            // Exactly two rules are expected, in band order: flat 3 up to 1000, then a rate of
            // 0.01 from 1000, with no stale sum-5 rule left over.
            Assert.Equal(new decimal?[] { 3m, null }, rules.Select(c => c.CommissionSum));
            Assert.Equal(new decimal?[] { null, 0.01m }, rules.Select(c => c.CommissionRate));
        }

        [Fact]
        public void A_service_update_with_page_texts_and_name_translations_keeps_both()
        {
            var layer = _terminal.Open();
            var water = Water();
            // Page text 5001 for language 1, bound to service 101.
            water.Service.Language = new List<ServicePageLangParam> { new ServicePageLangParam { LangID = 1, LangDictID = 5001, LangServID = 101, Value = "Enter the account" } };
            // The service name translation is stored under dictionary id 5002.
            water.Service.ServiceLanguage = new ServiceLanguageDictionaryParam { LanguageId = 5002, UaLanguage = "Вода", RuLanguage = "Вода", EnLanguage = "Water" };

            layer.UpdateServiceData(water, "hash-101");

            var texts = layer.FillLanguageDictionary(1);
            // Looked up by dictionary id, then the "Text" column, then the service id.
            Assert.Equal("Enter the account", texts[5001]["Text"][101]);
            // The name translation has a single value under 5002.
            Assert.Equal("Вода", texts[5002]["Text"].Values.Single());
        }

        [Fact]
        public void An_event_added_to_the_log_is_read_back()
        {
            var layer = _terminal.Open();

            layer.AddToEventLog(EventSource.Printer, EventCode.PrinterPaperLow, "paper 10%");

            var entry = layer.GetLastEvent(EventSource.Printer);
            Assert.Equal((int)EventCode.PrinterPaperLow, entry.EventID);
            Assert.Equal((int)EventSource.Printer, entry.EventSourceID);
            Assert.Equal("paper 10%", entry.BinData);
            Assert.Contains(layer.EventLogs, e => e.EventLogID == entry.EventLogID);
        }

        [Fact]
        public void A_damaged_database_file_is_moved_to_backup_and_recreated()
        {
            Directory.CreateDirectory(TestTerminal.DbFolder);
            // A file that SQLite cannot open as a database.
            File.WriteAllText(DbFile, "this is not a database");

            var layer = _terminal.Open();

            Assert.False(layer.HasError);
            // The bad file is moved, not deleted, and is the only file in the Backup folder.
            var backup = Directory.GetFiles(Path.Combine(TestTerminal.DbFolder, "Backup")).Single();
            Assert.Equal("this is not a database", File.ReadAllText(backup));
            Assert.Equal(111, layer.DbVersion);
            var damaged = layer.GetLastEvent(EventSource.SystemAgent, EventCode.DbDamaged);
            // The event logged for the damage carries a text message in BinData.
            Assert.StartsWith("БД повреждена", damaged.BinData);
        }

        [Fact]
        public void An_evaluation_period_keeps_its_stored_start_when_clients_are_counted()
        {
            var layer = _terminal.Open();
            layer.UpdateEvaluationConfig(new EvaluationConfig { RatingType = 1, IntervalBetweenClients = 2, IsEnabled = true });

            // The first read starts the period and stores its start.
            var config = layer.GetCofigs().Single();
            // A second read returns the same start, so reading does not restart the period.
            Assert.Equal(config.StartTime, layer.GetCofigs().Single().StartTime);

            // Reset, one increment and a store must give a counter of 1, while the period start
            // stays as stored.
            layer.ResetTerminalEvaluationCounter(config);
            config.CientIntervalCounter++;
            layer.UpdateTerminalEvaluationCounter(config);

            var counted = layer.GetCofigs().Single();
            Assert.Equal(1, counted.CientIntervalCounter);
            Assert.Equal(config.StartTime, counted.StartTime);
        }

        [Fact]
        public void Service_parameters_nested_two_deep_or_without_their_parent_are_read_and_left_out()
        {
            var layer = _terminal.Open();
            // Root 10 with child 11 and grandchild 12 under it; 13 points at a parent that is missing.
            layer.ExecuteOtherQuery(@"INSERT INTO SERVICE_PARAMS (serv_id, page_param_id, parent_page_param_id, page_param_type, page_param_name, varchar_value)
                VALUES (101, 10, NULL, 1, 'Form', ''), (101, 11, 10, 1, 'Field', ''), (101, 12, 11, 1, 'Part', ''), (101, 13, 99, 1, 'Lost', '')");

            // Read on the thread pool and waited for at most ten seconds, so a read that never
            // returns fails the test instead of stalling the run.
            var read = System.Threading.Tasks.Task.Run(() => layer.ServiceDataDictionary);

            Assert.True(read.Wait(TimeSpan.FromSeconds(10)));
            // Row 13, whose parent 99 does not exist, is not returned; only root 10 sits at the
            // top level for service 101.
            var root = (ServiceParameter)Assert.Single(read.Result[101]);
            Assert.Equal(10, root.ParameterId);
            // Only the direct child 11 is listed under the root.
            Assert.Equal(new[] { 11 }, root.InnerParameters.Select(p => p.ParameterId));
        }

        [Fact]
        public void A_deactivated_button_is_read_back_as_deactivated()
        {
            var layer = _terminal.Open();

            // A button stored with Activated false must not come back as activated.
            layer.UpdateButtonsInfo(new ButtonInfo { ID = 7, GroupId = 1, Name = "Utilities", TypeID = 1, Activated = false });

            Assert.False(layer.GetButtonInfo(7).Activated);
        }

        [Fact]
        public void A_button_without_services_is_not_enabled_beside_one_with_a_service()
        {
            var layer = _terminal.Open();
            layer.UpdateButtonsInfo(new ButtonInfo { ID = 7, GroupId = 1, Name = "Utilities", TypeID = 1, Activated = true });
            layer.UpdateButtonsInfo(new ButtonInfo { ID = 8, GroupId = 1, Name = "Internet", TypeID = 1, Activated = true });
            var water = Water(new Commission { ServiceID = 101, CommissionSum = 5m, PaymentMethod = PaymentMethod.Cash.GetId() });
            // Linking service 101 to button 7 is what makes 7 enabled; button 8 has no service and
            // stays disabled even though it is activated.
            water.Service.ParentButtonId = 7;
            layer.UpdateServiceData(water, "hash-101");

            Assert.True(layer.GetIsEnabledButton(7));
            Assert.False(layer.GetIsEnabledButton(8));
        }

        [Fact]
        public void Two_buttons_asked_together_come_back_each_with_its_own_name()
        {
            var layer = _terminal.Open();
            layer.UpdateButtonsInfo(new ButtonInfo { ID = 7, GroupId = 1, Name = "Utilities", TypeID = 1, Activated = true });
            layer.UpdateButtonsInfo(new ButtonInfo { ID = 8, GroupId = 1, Name = "Internet", TypeID = 1, Activated = true });

            // Both ids are fetched in one call.
            var buttons = layer.GetButtonInfos(new[] { 7, 8 });

            // Sorted by ID, so the check does not depend on the order in which rows are returned.
            Assert.Equal(new[] { "Utilities", "Internet" }, buttons.OrderBy(b => b.ID).Select(b => b.Name));
        }

        /// <summary>
        /// Service 101 with the currency, group and provider ids it needs, plus whatever commission
        /// rules are passed in.
        /// </summary>
        private static ServiceInfo Water(params Commission[] commissions)
        {
            return new ServiceInfo
            {
                Service = new Service
                {
                    ServiceID = 101, ServiceName = "Water", Activated = true,
                    Currency = new Currency { CurrencyID = 980 }, ServicesGroup = new ServicesGroup { GroupID = 1 }, Provider = new Provider { ProviderID = 1 }
                },
                PayCommissions = commissions.ToList()
            };
        }

        private static string ReadDbVersion(string password)
        {
            // FailIfMissing makes a missing file throw instead of creating an empty one; with
            // pooling off, the file is released when the connection is disposed.
            var connectionString = $"Data Source={DbFile};FailIfMissing=True;Pooling=False" + (password == null ? string.Empty : ";Password=" + password);
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT value FROM CONFIG WHERE key = 'dbVersion'", connection))
                    return (string)command.ExecuteScalar();
            }
        }
    }
}
