using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Castle.DynamicProxy;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using DotRas;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.ATCommands;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Interfaces;
using Interfaces.DB;
using Interfaces.Network;
using Interfaces.PaymentReceiver;
using Network;
using Network.PPP;
using Network.ServiceClients;
using Network.ServiceClients.Model;
using Newtonsoft.Json.Linq;
using SerialPortLib;
using SettingsConfig;
using SettingsConfig.PPPSettings;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The connection manager keeps static settings, so these tests run in one collection.
    /// </summary>
    [Collection("DependencyManager")]
    public class NetworkTests
    {
        /// <summary>
        /// Every client fetches this token from /Auth/Token first and sends it back as a header.
        /// </summary>
        private const string TokenJson = "{\"AccessToken\":\"6f1c2a9e-0000-4000-8000-000000000001\"}";

        [Fact]
        public void ConnectionManager_with_a_lan_interface_reports_established_then_broken_when_the_server_goes_away()
        {
            // Every path other than the token gets "1", which is enough to answer the ping.
            using (var server = new StandInKioskApi((path, body) => path.EndsWith("/Auth/Token") ? (200, TokenJson) : (200, "1")))
            using (TestEnvironment.Create(server.BaseUrl))
            {
                var manager = new ConnectionManager(new PersonalAreaSession(), TestEnvironment.RemoteController);
                var established = new ManualResetEventSlim();
                var broken = new ManualResetEventSlim();

                manager.Initialize();
                Assert.True(manager.InitializationHandle.WaitOne(TimeSpan.FromSeconds(60)));
                // At least the LAN adapter must be found for the connection to go through it.
                Assert.Contains(manager.Interfaces, o => o.Interface is Network.NetworkInterfaces.LanInterface);
                // Handlers are attached before Start, so the first established event is not
                // missed.
                manager.ConnectionEstablished += (s, e) => established.Set();
                manager.ConnectionBroken += (s, e) => broken.Set();
                manager.Start();

                Assert.True(established.Wait(TimeSpan.FromSeconds(30)));
                // IsConnected can be set after the event fires, so the test spins for up to 5 s.
                Assert.True(SpinWait.SpinUntil(() => manager.IsConnected, 5000));
                Assert.Contains(server.Requests, r => r.Path == "/api/v1.0/Kiosk/Update/Ping");

                // Stopping the listener makes the next connection check fail.
                server.Dispose();
                Assert.True(broken.Wait(TimeSpan.FromSeconds(30)));
                Assert.True(SpinWait.SpinUntil(() => !manager.IsConnected, 5000));
                manager.Uninitialize();
            }
        }

        [Fact]
        public void Login_through_KioskApiClient_sends_the_built_body_and_reads_the_answer_as_contract()
        {
            using (var server = new StandInKioskApi((path, body) => path.EndsWith("/Auth/Token")
                       ? (200, TokenJson)
                       : (200, "{\"ResponseCode\":100,\"SessionGuid\":\"s-42\",\"ClientId\":7}")))
            using (TestEnvironment.Create(server.BaseUrl))
            {
                var session = new PersonalAreaSession();
                var client = TestEnvironment.CreateClient(session, 1001);

                var result = client.Login(new LoginRequest { PhoneNumber = "380501112233", Password = "secret" });

                Assert.False(result.Error);
                var data = ((KioskApiResult<SessionResponse>)result).Data;
                Assert.Equal("s-42", data.SessionGuid);
                Assert.Equal(7, data.ClientId);
                // The session takes SessionGuid as its token.
                Assert.Equal("s-42", session.Token);
                // The login path is lowercase and starts at BaseUrl's /api.
                var request = server.Requests.Single(r => r.Path == "/api/v1.0/kiosk/client/login");
                var body = JObject.Parse(request.Body);
                Assert.Equal("380501112233", (string)body["PhoneNumber"]);
                Assert.Equal("secret", (string)body["Password"]);
                // The kiosk id passed to CreateClient is sent as a header.
                Assert.Equal("1001", request.Headers["KioskId"]);
                Assert.Equal("6f1c2a9e-0000-4000-8000-000000000001", request.Headers["City24Auth"]);
            }
        }

        [Fact]
        public void An_error_answer_becomes_an_error_result_and_keeps_the_session()
        {
            using (var server = new StandInKioskApi((path, body) => path.EndsWith("/Auth/Token")
                       ? (200, TokenJson)
                       : (400, "{\"ResponseCode\":1001,\"Message\":\"Wrong password\"}")))
            using (TestEnvironment.Create(server.BaseUrl))
            {
                var session = new PersonalAreaSession();
                var client = TestEnvironment.CreateClient(session, 1001);

                var result = client.Login(new LoginRequest { PhoneNumber = "380501112233", Password = "bad" });

                // A 400 answer becomes an error result, not an exception. ResponseCode 1001 maps
                // to GENERAL_INVALID_PARAMETERS_VALUE.
                Assert.True(result.Error);
                Assert.Equal("Wrong password", result.ErrorInfo.Message);
                Assert.Equal(ApiStatusCode.GENERAL_INVALID_PARAMETERS_VALUE, result.ErrorInfo.StatusCode);
                // A failed login leaves the session without a token.
                Assert.True(string.IsNullOrEmpty(session.Token));
            }
        }

        [Fact]
        public void A_failing_first_address_is_marked_unreachable_and_the_request_is_retried_on_the_next()
        {
            using (var server = new StandInKioskApi((path, body) => path.EndsWith("/Auth/Token") ? (200, TokenJson) : (200, "1")))
            {
                // FreePort gives a port that was free a moment ago, so nothing answers there.
                // Priority 1 makes this address the first one tried.
                var dead = new Address(1, "dead", "http://127.0.0.1:" + StandInKioskApi.FreePort() + "/api", ServiceTypes.MainKioskApi, null, null, 1, null);
                var live = new Address(2, "live", server.BaseUrl, ServiceTypes.MainKioskApi, null, null, 2, null);
                using (TestEnvironment.Create(server.BaseUrl, dead, live))
                    TestEnvironment.CreateClient(new PersonalAreaSession(), 1001).Ping();

                Assert.Contains(server.Requests, r => r.Path == "/api/v1.0/Kiosk/Update/Ping");
                // The failure is recorded through UpdateServerAddressState.
                Assert.Contains(TestEnvironment.AddressStates, a => a.Id == 1 && a.Reachable == false);
            }
        }

        [Fact]
        public void With_every_other_address_still_waiting_out_its_delay_a_failing_request_stays_on_its_address()
        {
            using (var server = new StandInKioskApi((path, body) => path.EndsWith("/Auth/Token") ? (200, TokenJson) : (200, "1")))
            {
                // The kiosk was online just now, so both addresses wait five minutes before they are tried again.
                var dead = new Address(1, "dead", "http://127.0.0.1:" + StandInKioskApi.FreePort() + "/api", ServiceTypes.MainKioskApi, null, null, 1, 5);
                // The live address also has a delay, so it cannot be switched to.
                var live = new Address(2, "live", server.BaseUrl, ServiceTypes.MainKioskApi, null, null, 2, 5);
                using (TestEnvironment.Create(server.BaseUrl, dead, live))
                    Assert.IsNotType<StackOverflowException>(Record.Exception(() => TestEnvironment.CreateClient(new PersonalAreaSession(), 1001).Ping()));

                // Not even the token request reaches the live server.
                Assert.Empty(server.Requests);
                Assert.Contains(TestEnvironment.AddressStates, a => a.Id == 1 && a.Reachable == false);
            }
        }

        [Fact]
        public void Modem_answers_an_AT_command_sent_through_SendCommand()
        {
            // Sets the answer the modem gives to this exact command line.
            using (var device = new PtyModem { ["AT+CSQ"] = "+CSQ: 21,99" })
            {
                var modem = ModemOn(device);

                Assert.True(modem.SendCommand(new ATCommandData { CommandName = "Сигнал", Command = "AT+CSQ", Timeout = 5 }, out var result));
                // The echoed command is dropped. The answer and OK are joined with
                // Environment.NewLine.
                Assert.Equal("+CSQ: 21,99" + Environment.NewLine + "OK", result);
            }
        }

        [Fact]
        public void A_refused_command_and_a_silent_modem_give_false_within_the_timeout()
        {
            using (var device = new PtyModem())
            {
                var modem = ModemOn(device);

                // A command with no answer set gets ERROR, and the call returns false.
                Assert.False(modem.SendCommand(new ATCommandData { Command = "AT^SYSCFG=13,1,3fffffff,0,0", Timeout = 5 }, out var result));
                Assert.Equal("ERROR", result);

                device.Silent = true;
                var watch = Stopwatch.StartNew();
                Assert.False(modem.SendCommand(new ATCommandData { Command = "AT+CSQ", Timeout = 1 }, out result));
                // Timeout is in seconds: 1 gives from 0.9 to 3 s, with slack for scheduling.
                Assert.InRange(watch.Elapsed.TotalSeconds, 0.9, 3);
                Assert.Contains("не ответил", result);
            }
        }

        [Fact]
        public void RefreshSimInfo_reads_the_operator_from_the_IMSI_and_asks_it_for_balance_and_number()
        {
            Fake.Shared(() => new SettingsManager { Settings = new SettingsConfig.Settings() });
            var manager = new ConnectionManager(new PersonalAreaSession(), TestEnvironment.RemoteController);
            ConnectionManager.SettingsManager.GprsSettings = new GprsSettings
            {
                Settings = new[] { new GprsSetting { Name = "Lifecell", MCC = "255", MNC = "06", BalanceCommands = "*111#|*121#", PhoneNumberCommands = "*161#" } }
            };
            // Without this flag the phone number commands are not sent.
            ConnectionManager.NetworkSettings.ModemSettings.NeedGetPhoneNumberFromOperator = true;
            using (var device = new PtyModem
                   {
                       ["AT+CIMI"] = "255061234567890",
                       ["AT+CSQ"] = "+CSQ: 31,99",
                       ["AT+CUSD=1,\"*121#\",15"] = "+CUSD: 0,\"Balance 12.50 UAH\",15",
                       ["AT+CUSD=1,\"*161#\",15"] = "+CUSD: 0,\"Your number +380631234567\",15"
                   })
            {
                var modem = ModemOn(device);
                // The modem reads the GPRS settings through the manager to match the operator.
                modem.SetDataProvider(manager);

                Assert.True(modem.RefreshSimInfo(out _));
                // The IMSI starts with MCC 255 and MNC 06, which matches this setting.
                Assert.Equal("Lifecell", modem.OperatorName);
                // 31 is the top of the 0–31 +CSQ range, so it maps to 100.
                Assert.Equal(100, modem.SignalQuality);
                // The first balance command gets ERROR and the second gets the answer, which is
                // then used.
                Assert.Equal("Balance 12.50 UAH", modem.Balance);
                // The number is taken out of the surrounding text of the answer.
                Assert.Equal("+380631234567", modem.PhoneNumber);
            }
        }

        /// <summary>
        /// A modem whose port is the pseudo-terminal: Windows names a modem's port in its registry,
        /// here the test opens it in the modem's place.
        /// </summary>
        private static ModemInterface ModemOn(PtyModem device)
        {
            var modem = new ModemInterface(new RasDevice { Name = "GSM modem", DeviceType = RasDeviceType.Modem });
            var port = new SerialPortIO(device.SlavePath);
            // SerialPortIO keeps its SerialPort private; the test reaches it to attach the
            // pseudo-terminal.
            var serialPort = (SerialPort)typeof(SerialPortIO).GetField("_port", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(port);
            PseudoTerminal.Attach(serialPort, device.SlavePath, 500, 500);
            // WorkingPort is set directly instead of being looked up from the registry.
            typeof(ModemInterface).GetProperty("WorkingPort").SetValue(modem, port);
            return modem;
        }

        /// <summary>
        /// A GSM modem on a pseudo-terminal: echoes each command line, then gives its answer and OK,
        /// or ERROR for a command it has no answer for; a silent one answers nothing.
        /// </summary>
        private sealed class PtyModem : PseudoTerminal
        {
            private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
            public volatile bool Silent;

            public string this[string command]
            {
                set { _answers[command] = value; }
            }

            /// <summary>
            /// Input may end in an unfinished line. Only lines ending in CR are handled; the rest
            /// waits for more bytes.
            /// </summary>
            protected override void Received(List<byte> input)
            {
                int end;
                while ((end = input.IndexOf((byte)'\r')) >= 0)
                {
                    var command = Encoding.ASCII.GetString(input.GetRange(0, end).ToArray()).Trim();
                    // Removes the command together with its CR.
                    input.RemoveRange(0, end + 1);
                    if (!Silent)
                        Write(Encoding.ASCII.GetBytes(command + "\r" + (_answers.TryGetValue(command, out var answer) ? "\r\n" + answer + "\r\n\r\nOK\r\n" : "\r\nERROR\r\n")));
                }
            }
        }
    }

    /// <summary>
    /// The collaborators the network code resolves from the shared container: real settings, and
    /// the DB layer, remote controller and payments receiver as test doubles reading the state
    /// that Create sets for the test.
    /// </summary>
    internal sealed class TestEnvironment
    {
        /// <summary>
        /// This is static: Create replaces it for each test, and the fake reads whatever Create set
        /// last.
        /// </summary>
        private static Address[] _addresses = new Address[0];
        public static readonly List<Address> AddressStates = new List<Address>();

        public static readonly IRemoteController RemoteController = Fake.Of<IRemoteController>();
        private static readonly IDBKioskData KioskData = Fake.Of<IDBKioskData>();
        /// <summary>
        /// Address states are recorded under a lock because the network code reports them from its
        /// own threads.
        /// </summary>
        private static readonly IDBServerAddressManager Addresses = Fake.Of<IDBServerAddressManager>(
            ("GetAddressesList", a => _addresses),
            ("UpdateServerAddressState", a => { lock (AddressStates) AddressStates.Add((Address)a[0]); return null; }));

        public static TestContainer Create(string kioskApiUrl, params Address[] addresses)
        {
            _addresses = addresses;
            lock (AddressStates) AddressStates.Clear();
            // Every test shares the same settings object, so each Create sets the values again.
            Fake.Shared(() => new SettingsManager { Settings = new SettingsConfig.Settings() });
            // The connection manager keeps the settings it resolved first, so those are the ones set.
            var network = ConnectionManager.NetworkSettings;
            network.KioskApiURL = kioskApiUrl;
            network.ConnectionCheckFrequency = 1;
            // Route updating is turned off so the test does not change the machine's routes.
            network.EnableRouteUpdating = false;
            network.SendTimeout = 5;
            // Every adapter has a priority already, so none is numbered and saved anew.
            network.InterfaceSettings = NetworkInterface.GetAllNetworkInterfaces()
                .Select((o, i) => new NetworkInterfaceSetting { Name = o.Description, Priority = i + 1 }).ToArray();
            var scope = new TestContainer();
            scope.Add(Addresses);
            scope.Add(KioskData);
            scope.Add(Fake.Of<IDBTrafficManager>());
            scope.Add(Fake.Of<IDBSettingsConfig>());
            scope.Add(Fake.Of<IPaymentsReceiver>());
            return scope;
        }

        public static KioskApiClient CreateClient(PersonalAreaSession session, int kioskId)
        {
            return new KioskApiClient(ConnectionManager.NetworkSettings.KioskApiURL, kioskId, null, 5,
                session, RemoteController, Addresses, KioskData);
        }
    }

    /// <summary>
    /// A Kiosk.Api stand-in on a free loopback port: records each request and answers with the
    /// handler's status and JSON.
    /// </summary>
    internal sealed class StandInKioskApi : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string, (int Status, string Body)> _handler;
        public readonly ConcurrentQueue<(string Path, string Body, NameValueCollection Headers)> Requests =
            new ConcurrentQueue<(string, string, NameValueCollection)>();

        public StandInKioskApi(Func<string, string, (int, string)> handler)
        {
            _handler = handler;
            var port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port + "/api";
            // The prefix is the root, so every path reaches Serve. BaseUrl adds /api.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once the listener is closed, which ends the loop.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // The request is recorded before it is answered, so it is in Requests by the time
                // the client has its reply.
                Requests.Enqueue((context.Request.Url.AbsolutePath, body, context.Request.Headers));
                var (status, answer) = _handler(context.Request.Url.AbsolutePath, body);
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Dispose can run twice, once to take the server away mid-test and again when the
            // using block ends. The check keeps the second call from touching the listener.
            if (_listener.IsListening)
                _listener.Close();
        }
    }
}
