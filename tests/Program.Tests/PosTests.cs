using System.Collections.Generic;
using AXECR98Lib;
using Castle.DynamicProxy;
using DeviceManager.Builders;
using DeviceManager.Dispensers;
using DeviceManager.Pos;
using DeviceManager.SearchManagers;
using Garvifen.BusinessObjects.Devices;
using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser.CVD;
using Interfaces.Event;
using Interfaces.PosTerminal;
using SettingsConfig;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Card payments and the day close through the POS managers, the search manager and the VeriFone
    /// terminal code, down to the AxECR98 stand-in. The terminal code keeps its locks in static members,
    /// so these tests run one at a time.
    /// </summary>
    [Collection("PosTerminal")]
    public class PosTests : System.IDisposable
    {
        private readonly SettingsManager _settings = new SettingsManager
        {
            Settings = new Settings
            {
                DeviceSettings =
                {
                    UsePosTerminal = true,
                    PosType = PaymentMethod.POSTerminalVeriFone.ToString(),
                    PosConnectionType = ConnectionType.Ethernet.ToString(),
                    PosIpAddress = "127.0.0.1",
                    PosPort = "2000",
                    WaitOperationTimeoutSeconds = 5,
                    PosCommandDelayMilliseconds = 0,
                }
            }
        };

        private readonly List<EventCode> _events = new List<EventCode>();
        private readonly IDeviceSearchManager<IPosTerminal> _pos;

        public PosTests()
        {
            AxECRClass98Class.TerminalAttached = true;
            AxECRClass98Class.HostResponseCode = 0;
            // No database is given, so no device record is kept; the lookup test passes one.
            _pos = new ComDeviceSearchManager<IPosTerminal>(new PosTerminalBuilder(_settings), null);
        }

        public void Dispose()
        {
            _pos.Dispose();
            AxECRClass98Class.TerminalAttached = false;
        }

        /// <summary>
        /// A new proxy on each use, but all of them write to the same _events list.
        /// </summary>
        private IDBEventManager EventLog =>
            new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IDBEventManager>(new EventRecorder(_events));

        private PosPaymentManager PaymentManager() => new PosPaymentManager(EventLog, _settings, null, _pos);

        private PosSettlementManager SettlementManager() => new PosSettlementManager(EventLog, _settings, _pos, null, null);

        [Fact]
        public void ApprovedCardPaymentComesBackWithReceiptData()
        {
            var manager = PaymentManager();

            // The amount and the commission add up: 150.25 + 2.25 = 152.50, reported as "152.5".
            var purchase = manager.Purchase(150.25m, 2.25m, 1);
            Assert.True(purchase.Result);

            var confirm = manager.Confirm(purchase.Data);
            Assert.True(confirm.Result);
            Assert.Equal("152.5", confirm.Data.Amount);
            Assert.Equal("0", confirm.Data.ResponseCode);
            Assert.False(string.IsNullOrEmpty(confirm.Data.AuthCode));
            Assert.False(string.IsNullOrEmpty(confirm.Data.TransactionRrn));
            Assert.NotEqual("0", confirm.Data.InvoiceNum);
        }

        [Fact]
        public void ThePosStoredByItsSearchIsFoundByTheLookupWith12()
        {
            using (var terminal = new TestTerminal(5150))
            {
                var db = terminal.Open();
                using (var pos = new ComDeviceSearchManager<IPosTerminal>(new PosTerminalBuilder(_settings), db))
                {
                    Assert.True(pos.Initialize());

                    var manager = new PosPaymentManager(EventLog, _settings, db, pos);
                    Assert.True(manager.Open());

                    // The device stored during Initialize is found by the serial the manager read
                    // at Open, with an interaction time recorded.
                    Assert.NotNull(db.GetKioskDevicesBySerial(12, manager.LastSerial).LastInteractionTime);
                }
            }
        }

        [Fact]
        public void DeclinedCardPaymentIsNotConfirmed()
        {
            // The host's code comes back as the response code, and the payment fails.
            AxECRClass98Class.HostResponseCode = 14;
            var manager = PaymentManager();

            var purchase = manager.Purchase(80m, 0m, 1);
            Assert.False(purchase.Result);
            Assert.Equal("14", purchase.Data.ResponseCode);
            Assert.Equal(2020, purchase.ResponseCodeUid);
            Assert.True(string.IsNullOrEmpty(purchase.Data.AuthCode));

            // Nothing is held for a confirm after a decline.
            Assert.False(manager.Confirm(purchase.Data).Result);
            // A decline leaves the manager free for the next payment.
            Assert.False(manager.IsBusy);
        }

        [Fact]
        public void PaymentWithoutTerminalFailsAsNotConnected()
        {
            AxECRClass98Class.TerminalAttached = false;

            var purchase = PaymentManager().Purchase(10m, 0m, 1);

            Assert.False(purchase.Result);
            // The not-connected uid is built with an empty detail.
            Assert.Equal(PosErrorCodes.GetErrorCodeUid(PosErrorCodes.NotConnectedError, string.Empty), purchase.ResponseCodeUid);
        }

        [Fact]
        public void SettlementClosesTheDayAndIsLogged()
        {
            var result = SettlementManager().Settlement(null);

            Assert.True(result.Result);
            Assert.Equal(EventCode.PosSettlementSuccess, Assert.Single(_events));
            // The device is closed again after the day close.
            Assert.False(_pos.Device.IsInitialized);
        }

        [Fact]
        public void SettlementWithoutTerminalFailsAndIsLogged()
        {
            AxECRClass98Class.TerminalAttached = false;

            var result = SettlementManager().Settlement(null);

            Assert.False(result.Result);
            Assert.Equal("Failed to connect to the POS", result.ErrorMessage);
            Assert.Equal(EventCode.PosSettlementFailed, Assert.Single(_events));
        }

        [Fact]
        public void DispenserManagerOpensReleasesAndClosesTheDispenser()
        {
            var dispenser = new Dispenser();
            var manager = new CVDDispenserManager(new ComDeviceSearchManager<ICVDDispenser>(dispenser, null), null);

            // Release opens the dispenser, releases once and closes it again.
            Assert.True(manager.Release());
            Assert.Equal(1, dispenser.Released);
            Assert.False(dispenser.IsInitialized);

            // An unreachable dispenser fails to open, so Release is never reached and the count
            // stays 1.
            dispenser.Reachable = false;
            Assert.False(manager.Release());
            Assert.Equal(1, dispenser.Released);
        }

        private sealed class EventRecorder : IInterceptor
        {
            private readonly List<EventCode> _events;

            public EventRecorder(List<EventCode> events)
            {
                _events = events;
            }

            public void Intercept(IInvocation invocation)
            {
                // Only event-log writes are recorded, with the event code taken from the second
                // argument.
                if (invocation.Method.Name.StartsWith("AddToEventLog"))
                    _events.Add((EventCode)invocation.Arguments[1]);
            }
        }

        /// <summary>
        /// A card dispenser on a serial port: no dispenser driver is part of the program.
        /// </summary>
        private sealed class Dispenser : ICVDDispenser, IComPortDeviceBuilder<ICVDDispenser>
        {
            public bool Reachable = true;
            public int Released;

            public ICVDDispenser Device => this;
            public bool IsBusy => false;
            public DeviceType DeviceType => DeviceType.Validator;
            public bool IsInitialized { get; private set; }
            public bool Filled => true;

            /// <summary>
            /// Opening succeeds exactly when the dispenser is reachable.
            /// </summary>
            public bool Open(bool needPing) => IsInitialized = Reachable;
            public bool Open(string portName, bool needPing) => Open(needPing);
            public void Close() => IsInitialized = false;
            public string GetModel() => "CVD";
            public string GetSerial() => null;

            public bool Release()
            {
                Released++;
                // Every call is counted, but only an open dispenser reports success.
                return IsInitialized;
            }
        }
    }
}
