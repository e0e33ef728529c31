using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using ClientServices;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Validation;
using Garvifen.Terminal.Devices.Validators.CashValidator;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.CashValidator.Enums;
using Interfaces.Certificates;
using Interfaces.CashValidator.Events;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using Interfaces.UI;
using Network;
using Network.ServiceClients.Model;
using Newtonsoft.Json.Linq;
using PaymentModules;
using PaymentModules.CashSnapshot;
using PaymentModules.Encashment.Facotory;
using PaymentModules.Encashment.Providers;
using PaymentsSender.Senders;
using PrintersManager;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The payment modules joined as the program joins them: the payments receiver with the
    /// validator it creates (work without a bill validator: NullValidator), the real database
    /// layer on a temporary file, the requisites validator, the payments sender and the
    /// encashment manager printing on a queue of the stand-in spooler, talking to a stand-in of
    /// the server on 127.0.0.1 set in the network settings.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class PaymentsTests : IDisposable
    {
        /// <summary>
        /// The terminal id of the test database. Cassettes are opened under it, and StartReceiver
        /// checks that the receiver reports it.
        /// </summary>
        private const int TerminalId = 5150;

        /// <summary>
        /// Nothing in this class ever signals this handle, so a receiver's background printer
        /// search that waits on it stays waiting.
        /// </summary>
        private static readonly ManualResetEvent ConnectionNotInitialized = new ManualResetEvent(false);

        private readonly SynchronizationContext _testContext;
        private readonly TestTerminal _terminal;
        private readonly StandInKioskApi _server;
        private readonly TestContainer _scope;
        private readonly TerminalDbLayer _db;
        private readonly ClientServiceManager _clientServices;
        private readonly ClientServiceContext _context;
        private readonly RequisitesValidator _requisitesValidator;
        private readonly string _printerName = "Kiosk-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Answer body for Payment/Validate requests. The default passes every request; a test may
        /// replace it to answer according to the decoded request.
        /// </summary>
        private Func<JObject, string> _validateAnswer = args => "{\"ValidateResult\":true}";

        public PaymentsTests()
        {
            // The requisites validator built here and the receiver's validator (StartReceiver) post
            // to the context they are built on for as long as they live; xunit's own context would
            // wait for those operations forever.
            _testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            // The settings changed next belong to the SettingsManager resolved after the test
            // terminal is created.
            _terminal = new TestTerminal(TerminalId);
            var settings = DependencyManager.Resolve<SettingsManager>().Settings;
            // Lets the receiver start without a bill validator, which gives it a NullValidator.
            settings.ValidatorSettings.AllowWorkWithOutValidator = true;
            settings.PrintersSettings.WorkWithoutPrinter = true;

            _server = new StandInKioskApi(Answer);
            var network = ConnectionManager.NetworkSettings;
            network.KioskApiURL = _server.BaseUrl;
            network.SendTimeout = 5;

            _scope = new TestContainer();
            _clientServices = new ClientServiceManager();
            _context = new ClientServiceContext();
            // This one database instance is registered below under every database interface. The
            // receiver, the sender and the encashment code therefore read and write the same
            // store.
            _db = _terminal.Open();
            // Cash is payment method type 1, as the server's method list says.
            _db.UpdatePaymentMethodTypes(new List<PaymentMethodType> { new PaymentMethodType { PayMethodId = PaymentMethod.Cash.GetId(), PayMethodTypeId = 1 } });
            // Payments go through a client that TestEnvironment creates for this terminal. The
            // connection always reports itself connected and enabled.
            var connection = Fake.Of<IConnectionManager>(
                ("get_PaymentsService", a => TestEnvironment.CreateClient(new PersonalAreaSession(), TerminalId)),
                ("get_IsConnected", a => true),
                // Not yet initialized: the receiver's background printer search waits on it.
                ("get_InitializationHandle", a => ConnectionNotInitialized),
                ("get_ReceivePaymentsEnabled", a => true),
                ("CheckConnectionExists", a => true),
                ("get_AddressCount", a => 1));
            DependencyManager.Container.Register(
                Component.For(typeof(IDBPaymentContext), typeof(IDBPayoutManager), typeof(IDBEventManager), typeof(IDBSettingsConfig),
                        typeof(IDBKioskDeviceManager), typeof(IDBRequestCacheManager), typeof(IDBKioskLockManager),
                        typeof(IDBCashSnapshotManager), typeof(IDBServiceManager), typeof(IDBManager), typeof(IDBBillsManager))
                    .Instance(_db));
            _scope.Add(connection);
            _scope.Add(Fake.Of<IRemoteController>(("get_ReceivePaymentsEnabled", a => true)));
            _scope.Add(Fake.Of<IEventsSender>());
            _scope.Add(Fake.Of<ICertificateManager>());
            _scope.Add<IClientServiceManager>(_clientServices);
            _scope.Add<IClientServiceContext>(_context);
            // The sender gets _db under two interfaces and the fake connection, so a delivered
            // payment is marked in the same database.
            _scope.Add<IPaymentsSender>(new UndeliveredPaymentsSender(_db, _db, connection));
            _scope.Add<ICashSnapshotManager>(new CashSnapshotManager());
            _scope.Add<IRequisitesValidator>(_requisitesValidator = new RequisitesValidator());
            _scope.Add<IEncashmentCheckFactory>(new EncashmentCheckFactory(new DefaultEncashmentCheckProvider()));
            _scope.Add<ICheckPrint>(new CheckPrint());
            _scope.Add<IXmlCheckPrint>(new XmlCheckPrint());
        }

        public void Dispose()
        {
            // Puts back the context that the constructor set aside.
            SynchronizationContext.SetSynchronizationContext(_testContext);
            _scope.Dispose();
            _server.Dispose();
            _terminal.Dispose();
        }

        [Fact]
        public void Bills_reported_by_the_validator_add_up_on_the_payment_that_is_stored_closed_and_sent()
        {
            // The cassette is opened first, so the stacked bills are recorded in it.
            var cassetteId = _db.OpenCassette(1000, TerminalId);
            var receiver = StartReceiver();
            _context.LoadServiceOnly(Service(101, 5m));

            var validator = Assert.IsType<NullValidator>(receiver.Validator);
            // Two bills, 100 and 50, so the current item should total 150.
            validator.OnBillStacked(new BillStackedEventArgs(100m, ValidatorCurrency.UAH, BillType.Paper, false));
            validator.OnBillStacked(new BillStackedEventArgs(50m, ValidatorCurrency.UAH, BillType.Paper, false));

            var item = _clientServices.CurrentItem;
            Assert.Equal(150m, item.TotalCashSum);
            Assert.NotEqual(0, item.PayId);

            // The payment is closed before delivery. DeliverCurrentPayment then posts it to the
            // Payment/Delivery route.
            receiver.CloseCurrentItem(false, true);
            Assert.True(receiver.DeliverCurrentPayment(item));

            var payment = _db.GetPayment(item.PayId);
            Assert.Equal(101, payment.ServiceID);
            Assert.Equal(150m, payment.CashAmount);
            // The 150 in cash covers the pay sum and the commission together.
            Assert.Equal(item.TotalPaySum + item.TotalCommSum, payment.CashAmount);
            Assert.NotNull(payment.TimeClosed);
            // The denominations are sorted, so the order in which the bills were stacked does not
            // matter.
            Assert.Equal(new[] { 50m, 100m }, _db.GetCassetteBillsInfo(cassetteId).Select(b => b.Denomination).OrderBy(d => d).ToArray());
            // Single checks that exactly one delivery request was made.
            var sent = Decode(_server.Requests.Single(r => r.Path == "/api/v1.0/Kiosk/Payment/Delivery/Zip").Body);
            Assert.Equal(item.PayId, (long)sent["PayID"]);
        }

        [Fact]
        public void A_payment_method_stored_with_type_1_is_cash_and_its_payment_is_sent_as_a_cash_one()
        {
            // Both methods are stored with type 1. The provider added next reads these types from
            // _db.
            _db.UpdatePaymentMethodTypes(new List<PaymentMethodType>
            {
                new PaymentMethodType { PayMethodId = PaymentMethod.Cash.GetId(), PayMethodTypeId = 1 },
                new PaymentMethodType { PayMethodId = PaymentMethod.CashOnly.GetId(), PayMethodTypeId = 1 }
            });
            _scope.Add<IPaymentMethodTypeProvider>(new PaymentMethodTypeManager(_db));
            _db.OpenCassette(1000, TerminalId);
            var receiver = StartReceiver();
            _context.LoadServiceOnly(Service(101, 5m));
            // The payment uses CashOnly instead of the default method.
            _context.PayMethod = PaymentMethod.CashOnly.GetId();

            ((NullValidator)receiver.Validator).OnBillStacked(new BillStackedEventArgs(100m, ValidatorCurrency.UAH, BillType.Paper, false));
            var item = _clientServices.CurrentItem;
            receiver.CloseCurrentItem(false, true);

            // Through the provider, CashOnly comes out as a cash method.
            Assert.Equal(PaymentMethodTypes.Cash, PaymentMethod.CashOnly.Type());
            Assert.True(receiver.DeliverCurrentPayment(item));
            Assert.Equal(PaymentMethod.CashOnly.GetId(), _db.GetPayment(item.PayId).PayMethodID);
            Assert.Equal(item.PayId, (long)Decode(_server.Requests.Single(r => r.Path == "/api/v1.0/Kiosk/Payment/Delivery/Zip").Body)["PayID"]);
        }

        [Fact]
        public void During_a_payment_an_escrowed_bill_is_stacked_and_credited_and_after_it_the_kiosk_rests()
        {
            _db.OpenCassette(1000, TerminalId);
            var receiver = StartReceiver();
            // Built on no context, as the receiver is: a validator posts to its context while it lives.
            var validator = Task.Run(() => new StackingValidator()).Result;
            // Replaces the receiver's validator and, through the private method, subscribes the
            // receiver to its events as it would for its own validator.
            typeof(PaymentsReceiver).GetProperty(nameof(receiver.Validator)).SetValue(receiver, validator);
            typeof(PaymentsReceiver).GetMethod("SubscribeToValidatorEvents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(receiver, new object[] { validator });
            // The coin acceptor and statistic fakes are there for the code that resolves them
            // during receiving.
            _scope.Add(Fake.Of<IDeviceSearchManager<ICoinAcceptor>>(("get_Device", a => Fake.Of<ICoinAcceptor>())));
            _scope.Add(Fake.Of<IStatisticAccounter>());
            _context.LoadServiceOnly(Service(101, 5m));
            // As the requisites validator leaves the service and the receiver once they pass.
            _clientServices.CurrentItem.IsValid = true;
            // The receiver is set to Enabled before BeginReceive.
            receiver.SetState(PrState.Enabled);

            receiver.BeginReceive();
            // StackingValidator remembers the 100 in escrow. The test expects 100 to be credited,
            // that is, the receiver had the bill stacked.
            validator.OnEscrowBill(new EscrowBillEventArgs(100, ValidatorCurrency.UAH));

            Assert.Equal(100m, _clientServices.CurrentItem.TotalCashSum);
            // PaymentProcessing.IsBusy stays true while the payment is open.
            Assert.True(PaymentProcessing.IsBusy);

            // Closed as the payment finalizer closes it: the receiver keeps the service.
            Assert.True(receiver.CompleteReceive(true));
            Assert.Equal(PrState.HasService, receiver.State);
            Assert.False(PaymentProcessing.IsBusy);
            var defaultPage = Fake.Of<IUIManager>(("get_IsDefaultPage", a => true));
            // The wait runs on a pool thread with a 10-second limit. The fake UI manager already
            // reports the default page.
            Assert.True(Task.Run(() => DefaultPageWaiter.Wait(defaultPage)).Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void Requisites_are_validated_on_the_server_which_passes_or_refuses_them()
        {
            StartReceiver();
            _context.LoadServiceOnly(Service(101, 5m));
            var service = _clientServices.CurrentItem;
            // The requisite sent to the server is the user-input variable account.
            service["account", VariableType.UserInput] = "4411";
            var validator = _requisitesValidator;

            // Reads Props.account from the decoded request: 4411 passes, and any other value is
            // refused with a message.
            _validateAnswer = args => (string)args["Props"]["account"] == "4411"
                ? "{\"ValidateResult\":true,\"ValidateMessage\":\"ok\"}"
                : "{\"ValidateResult\":false,\"ValidateMessage\":\"no such account\"}";
            var passed = validator.Validate(new ValidationParam { RequestType = "ValidateAccount" }, service);

            service["account", VariableType.UserInput] = "9999";
            var refused = validator.Validate(new ValidationParam { RequestType = "ValidateAccount" }, service);

            Assert.True(passed.ValidateResult);
            Assert.False(refused.ValidateResult);
            Assert.Equal("no such account", refused.ValidateMessage);
            var asked = _server.Requests.Where(r => r.Path == "/api/v1.0/Kiosk/Payment/Validate/Zip").Select(r => Decode(r.Body)).ToList();
            // One request for each Validate call, each carrying service 101.
            Assert.Equal(2, asked.Count);
            Assert.All(asked, a => Assert.Equal(101, (int)a["ServiceID"]));
        }

        [Fact]
        public void Services_paid_together_are_stored_under_the_payment_of_the_first()
        {
            var receiver = StartReceiver();
            _context.LoadServiceOnly(Service(101, 5m));
            // A second service is added, so both items are open together.
            _clientServices.AddVariable(new ClientServiceData(Service(102, 5m)));
            var items = _clientServices.ClientServices.ToList();

            receiver.OpenAllCurrentItems();

            // Every stored payment, the first one included, has the first item's PayId as its
            // ParentPayID.
            Assert.All(items, item => Assert.Equal(items[0].PayId, _db.GetPayment(item.PayId).ParentPayID));
        }

        [Fact]
        public void An_encashment_with_the_cassette_taken_out_closes_it_on_the_server_and_locally_and_prints_the_check()
        {
            // Bills of 200, 200 and 50: CheckLines expects one 50, two 200s making 400, and 3
            // bills for 450.
            var cassetteId = CassetteWithBills(200m, 200m, 50m);
            var receiver = DependencyManager.Resolve<IPaymentsReceiver>();
            receiver.Printers.AddRange(PrintersTests.SearchPrinters(_printerName, PrintQueueStatus.None));
            ((NullValidator)receiver.Validator).OnCassetteRemoved();
            // Removing the cassette puts the receiver in PrError.
            Assert.Equal(PrState.PrError, receiver.State);

            // The 7 passed here is expected back as RemovedBy in the cassette-close request.
            var result = new EncashmentManager().PerformEncash(7, "Collector", "collector", true);

            // The result's Comment is shown if the assertion fails.
            Assert.True(result.Result, result.Comment);
            Assert.NotNull(_db.GetCassetteRemovedTime(cassetteId));
            // After the encashment no payment is left unsent.
            Assert.Equal(0, _db.AllNotSentPaymentsCount);
            var closed = Decode(_server.Requests.Single(r => r.Path == "/api/v2.0/Kiosk/Payment/Cassette/Close/Zip").Body);
            Assert.Equal(cassetteId, (long)closed["CassetteID"]);
            Assert.Equal(7, (int)closed["RemovedBy"]);
            var printed = PrintersTests.Received(_printerName);
            // Each expected check line must appear in the printed text.
            Assert.All(CheckLines(cassetteId), line => Assert.Contains(line, printed));
        }

        [Fact]
        public void The_encashment_check_for_e_mail_is_html_with_the_values_of_the_cassette()
        {
            var cassetteId = CassetteWithBills(200m, 200m, 50m);

            var html = new EncashmentManager().GetEncashCheckForEmail(cassetteId, 7, "Collector", "collector");

            // In the HTML, every space of a check line appears as &nbsp;.
            Assert.All(CheckLines(cassetteId), line => Assert.Contains(line.Replace(" ", "&nbsp;"), html));
        }

        [Fact]
        public void A_printer_failing_while_printing_the_encashment_check_is_reported_and_logged()
        {
            var cassetteId = CassetteWithBills(200m, 50m);
            // A printer that reports OK but throws when asked to print text.
            DependencyManager.Resolve<IPaymentsReceiver>().Printers.Add(Fake.Of<IPrinter>(
                ("get_PrinterState", a => PrinterState.OK),
                ("get_FontSettings", a => new FontSettings()),
                ("PrintText", a => throw new PrinterException(StatusCode.FailCommand))));

            // The failed print returns false and leaves event 13820 in the event log.
            Assert.False(new EncashmentManager().PrintEncashCheck(7, "Collector", "collector", cassetteId));
            Assert.NotNull(_db.GetLastEvent(EventSource.SPF_Application_SRC, EventCode.EVENT_CODE_13820));
        }

        [Fact]
        public void A_printer_search_after_a_printer_whose_close_fails_ends_and_lets_printers_be_searched_again()
        {
            // Here the connection is initialized, so the search does not wait for it.
            using (var scope = new TestContainer())
            {
                // The handle is already signaled, so the printer search goes ahead without
                // waiting.
                scope.Add(Fake.Of<IConnectionManager>(("get_InitializationHandle", a => new ManualResetEvent(true))));
                var receiver = new PaymentsReceiver();
                // Closing this printer throws.
                receiver.Printers.Add(Fake.Of<IPrinter>(("Close", a => throw new InvalidOperationException("The port is gone."))));

                // On a pool thread, as SearchPrinters runs it.
                Task.Run(() => receiver.AutoSearchPrinters()).Wait();

                // The search ended despite the exception and left CanSearchPrinter true.
                Assert.True(receiver.CanSearchPrinter);
            }
        }

        /// <summary>
        /// The open cassette after the bills are paid in one payment, closed; the receiver rests.
        /// </summary>
        private long CassetteWithBills(params decimal[] bills)
        {
            // Opens the cassette, pays the bills in as one payment for service 101, and closes the
            // payment.
            var cassetteId = _db.OpenCassette(1000, TerminalId);
            var receiver = StartReceiver();
            _context.LoadServiceOnly(Service(101, 5m));
            foreach (var bill in bills)
                ((NullValidator)receiver.Validator).OnBillStacked(new BillStackedEventArgs(bill, ValidatorCurrency.UAH, BillType.Paper, false));
            receiver.CloseCurrentItem(false, true);
            return cassetteId;
        }

        /// <summary>
        /// The check's cassette id, bill rows and total for the bills of 200, 200 and 50.
        /// </summary>
        private static string[] CheckLines(long cassetteId)
        {
            // Columns are 12 characters wide and right-aligned: denomination, count and sum. The
            // total row starts with 11 spaces, then the bill count in 24 characters and the total
            // in 12.
            return new[]
            {
                "Cassette ID: " + cassetteId, string.Format("{0,12}{1,12}{2,12}", 50, 1, 50),
                string.Format("{0,12}{1,12}{2,12}", 200, 2, 400), string.Format("           {0,24}{1,12}", 3, 450)
            };
        }

        /// <summary>
        /// Also registers the receiver, so later DependencyManager.Resolve calls for
        /// IPaymentsReceiver get this instance.
        /// </summary>
        private PaymentsReceiver StartReceiver()
        {
            // xunit sets its own context around the test method: the receiver is built on none.
            var testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var receiver = new PaymentsReceiver();
                _scope.Add<IPaymentsReceiver>(receiver);
                // Initialize must succeed, and the receiver must report the test terminal's id.
                Assert.True(receiver.Initialize());
                Assert.Equal(TerminalId, receiver.TerminalId);
                return receiver;
            }
            finally
            {
                // The test's own context comes back even if Initialize fails.
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
        }

        /// <summary>
        /// The receiver's validator with a note in escrow: stacking it reports it stacked.
        /// </summary>
        private sealed class StackingValidator : NullValidator
        {
            /// <summary>
            /// The denomination last put in escrow; StackBill reports it.
            /// </summary>
            private ulong _escrowed;

            public override void OnEscrowBill(EscrowBillEventArgs e)
            {
                _escrowed = e.Denomination;
                base.OnEscrowBill(e);
            }

            public override void StackBill()
            {
                // Reports a paper UAH bill of the escrowed denomination as stacked.
                OnBillStacked(new BillStackedEventArgs(_escrowed, ValidatorCurrency.UAH, BillType.Paper, false));
            }
        }

        /// <summary>
        /// The token route gets a fixed token, the validate route gets _validateAnswer applied to
        /// the decoded body, and every other route gets 200 with body 1.
        /// </summary>
        private (int, string) Answer(string path, string body)
        {
            if (path.EndsWith("/Auth/Token"))
                return (200, "{\"AccessToken\":\"6f1c2a9e-0000-4000-8000-000000000001\"}");
            if (path.EndsWith("/Payment/Validate/Zip"))
                return (200, _validateAnswer(Decode(body)));
            return (200, "1");
        }

        /// <summary>
        /// A Zip body: the GZip-packed JSON of the object, sent as a JSON base64 string.
        /// </summary>
        private static JObject Decode(string body)
        {
            // The body is a JSON string; its base64 text is unpacked, decompressed with GZip and
            // parsed as UTF-8 JSON.
            var packed = Convert.FromBase64String(JToken.Parse(body).Value<string>());
            using (var gzip = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// An active UAH service accepting 1 to 1000, with one commission of the given sum for the
        /// Terminal payment method.
        /// </summary>
        private static ServiceInfo Service(int id, decimal commission)
        {
            return new ServiceInfo
            {
                Service = new Service
                {
                    ServiceID = id, Activated = true, PayMin = 1m, PayMax = 1000m,
                    Currency = new Currency { CurrencyID = (int)ValidatorCurrency.UAH, CurrencyShortName = "UAH" }
                },
                PayCommissions = new List<Commission>
                {
                    new Commission { ServiceID = id, CommissionSum = commission, PaymentMethod = PaymentMethod.Terminal.GetId() }
                }
            };
        }
    }
}
