using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Castle.MicroKernel.Registration;
using ClientServices;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.UiResources;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.Certificates;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.Network.Loader;
using Interfaces.Statistic;
using Interfaces.UI;
using Network.ServiceClients;
using Network.ServiceClients.Model;
using Newtonsoft.Json;
using Repositories.Dictionary;
using Repositories.Download;
using SettingsConfig;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The remote controller's pass of server commands (planned connect, then each command the
    /// server holds), on the real database layer and the real Kiosk.Api client, against a server
    /// stand-in on 127.0.0.1 whose address is set in the network settings.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class RemoteControllerTests : IDisposable
    {
        private const int TerminalId = 5152;

        private readonly TestTerminal _terminal = new TestTerminal(TerminalId);

        private readonly TerminalDbLayer _layer;

        public RemoteControllerTests()
        {
            // Each test gets its own terminal database, disposed with the test.
            _layer = _terminal.Open();
        }

        public void Dispose()
        {
            _terminal.Dispose();
        }

        [Fact]
        public void An_update_of_services_sent_by_the_server_is_stored_and_raises_ServicesUpdated()
        {
            var service = new ServiceInfo
            {
                Service = new Service
                {
                    ServiceID = 101, ServiceName = "Water", Activated = true, PayMin = 1m, PayMax = 1000m,
                    Currency = new Currency { CurrencyID = 980 }, ServicesGroup = new ServicesGroup { GroupID = 1 }, Provider = new Provider { ProviderID = 1 }
                },
                PayCommissions = new List<Commission>()
            };
            var updates = new List<bool>();

            // Arguments come as key=value; pairs.
            var status = Run("UpdateService",
                new KioskCommand { KioskCommandID = 1, CommandID = (int)Enu_Command.UpdateService, RawArgs = "services_to_update=101;" },
                (path, body) =>
                {
                    if (path.EndsWith("/ServicesInfoHashByServices"))
                    {
                        // The hash request carries the service ids from services_to_update.
                        Assert.Equal(new[] { 101 }, JsonConvert.DeserializeObject<GetServicesInfoHashArgs>(Encoding.UTF8.GetString(body)).ServiceIds);
                        // This answer is the archive serialized as JSON, which turns the byte
                        // array into a base64 string. ServicesInfoItemZip below answers with the
                        // raw archive bytes instead.
                        var hashes = ArchiverSerializer.ArchiveObject(new List<ServiceInfoHash> { new ServiceInfoHash { ServiceId = 101, ServiceHash = "hash-101" } });
                        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(hashes));
                    }
                    return path.EndsWith("/ServicesInfoItemZip") ? ArchiverSerializer.ArchiveObject(service) : null;
                },
                controller => controller.ServicesUpdated += (s, e) => updates.Add(e.NeedFullUpdate));

            Assert.Equal(1, status.KioskCommandID);
            Assert.Contains("Оновлено: 1", status.ErrorMessage);
            Assert.True(status.ExecutedSuccess);
            // The hash the server sent is stored against the service.
            Assert.Equal("hash-101", _layer.ExistingServices[101]);
            Assert.Contains(true, updates);
        }

        [Fact]
        public void An_update_of_services_whose_hashes_cannot_be_fetched_is_reported_as_failed()
        {
            var status = Run("UpdateService",
                new KioskCommand { KioskCommandID = 9, CommandID = (int)Enu_Command.UpdateService, RawArgs = "services_to_update=101;" },
                (path, body) => throw new InvalidOperationException("no hashes"));

            Assert.Equal(9, status.KioskCommandID);
            Assert.False(status.ExecutedSuccess);
            // The failed command still sends back exactly one status, and that status carries the
            // error text.
            Assert.False(string.IsNullOrEmpty(status.ErrorMessage));
        }

        [Fact]
        public void A_service_sent_by_the_services_command_opens_with_its_commission_and_entry_page()
        {
            var service = new ServiceInfo
            {
                Service = new Service
                {
                    ServiceID = 101, ServiceName = "Water", Activated = true, PayMin = 1m, PayMax = 1000m,
                    Currency = new Currency { CurrencyID = 980 }, ServicesGroup = new ServicesGroup { GroupID = 1 }, Provider = new Provider { ProviderID = 1 },
                    ServiceParams = new List<ServiceParams> { new ServiceParams { PageParamId = 1, PageParamName = "EntryPage", VarcharValue = "Communal/CommunalAccountEnter" } }
                },
                PayCommissions = new List<Commission> { new Commission { ServiceID = 101, CommissionSum = 5m, PayMethodId = PaymentMethod.Cash.GetId() } }
            };

            // The full pass asks for button hashes (none here), then the service hashes, then the
            // one service they list.
            var status = Run("UpdateServices", new KioskCommand { KioskCommandID = 3, CommandID = (int)Enu_Command.UpdateServicesInfo },
                (path, body) => path.EndsWith("/GetButtonsHashes/Zip") ? ArchiverSerializer.ArchiveObject(new List<ButtonHash>())
                    : path.EndsWith("/ServicesInfoHashZip") ? ArchiverSerializer.ArchiveObject(new List<ServiceInfoHash> { new ServiceInfoHash { ServiceId = 101, ServiceHash = "hash-101" } })
                    : path.EndsWith("/ServicesInfoItemZip") ? ArchiverSerializer.ArchiveObject(service) : null);

            Assert.Contains("Обновлено: 1", status.ErrorMessage);
            var stored = _layer.GetServiceInfo(101);
            Assert.Equal(5m, Assert.Single(stored.PayCommissions).CommissionSum);
            // The menu's first step on the dictionary reloaded as App.InstanceServicesUpdated reloads it.
            using (var scope = new TestContainer())
            {
                var pages = new List<string>();
                scope.Add<IDBServiceManager>(_layer);
                var dictionary = new XmlServiceDictionary();
                // Reloaded only after the pass stored the service, so the dictionary holds its
                // EntryPage parameter.
                dictionary.Reload(true);
                scope.Add<IServiceParametersProvider>(dictionary);
                var manager = scope.Add<IClientServiceManager>(new ClientServiceManager());
                scope.Add(Fake.Of<IStatisticAccounter>());
                scope.Add(Fake.Of<IUIManager>(("LoadPage", a => { pages.Add((string)a[0]); return null; })));

                Assert.True(new ClientServiceContext().LoadService(stored));
                Assert.Equal("Communal/CommunalAccountEnter", manager.CurrentItem.EntryPage);
                // The first page loaded is the payment-method choice. The entry page is only kept
                // on the current item.
                Assert.Equal(new[] { "MultiplyServices/ChoosePaymentMethod" }, pages);
                // CommissionSum 5 for cash gives 5 on a payment of 100.
                Assert.Equal(5m, manager.CurrentItem.GetCommissionByPaySum(100m));
            }
        }

        [Fact]
        public void An_execute_query_command_returns_the_rows_to_the_server()
        {
            var status = Run("ExecuteQuery",
                new KioskCommand { KioskCommandID = 2, CommandID = (int)Enu_Command.ExecuteQuery, RawArgs = "SELECT key, value FROM CONFIG WHERE key = 'dbVersion'" });

            Assert.Equal(2, status.KioskCommandID);
            Assert.True(status.ExecutedSuccess);
            // The rows come back in ErrorMessage as CSV: quoted fields, a header line first, and
            // every line ended by Environment.NewLine.
            Assert.Equal("\"key\",\"value\"" + Environment.NewLine + "\"dbVersion\",\"111\"" + Environment.NewLine, status.ErrorMessage);
        }

        [Fact]
        public void A_failing_query_is_reported_to_the_server_as_failed_with_the_error()
        {
            var status = Run("ExecuteQuery",
                new KioskCommand { KioskCommandID = 4, CommandID = (int)Enu_Command.ExecuteQuery, RawArgs = "SELECT * FROM NO_SUCH_TABLE" });

            Assert.Equal(4, status.KioskCommandID);
            Assert.False(status.ExecutedSuccess);
            // The error text starts with the machine name and then gives the database's error
            // message.
            Assert.StartsWith("Имя компьтера=" + Environment.MachineName + "; Ошибка=", status.ErrorMessage);
            Assert.Contains("NO_SUCH_TABLE", status.ErrorMessage);
        }

        [Fact]
        public void A_skin_command_naming_a_registered_skin_raises_SkinUpdated()
        {
            var skins = new List<string>();

            var status = Run("UpdateSkin",
                new KioskCommand { KioskCommandID = 5, CommandID = (int)Enu_Command.UpdateSkin, RawArgs = "user_id=1;skin_name=Minevik;" },
                subscribe: controller =>
                {
                    // Runs inside Run's TestContainer, so the skins are registered in the
                    // container the handler resolves from.
                    DependencyManager.Container.Install(new AppConfigurator.Installers.SkinsInstaller());
                    controller.SkinUpdated += (s, e) => skins.Add(e.SkinName);
                });

            Assert.True(status.ExecutedSuccess, status.ErrorMessage);
            Assert.Equal(new[] { "Minevik" }, skins);
        }

        [Fact]
        public void Ui_resources_sent_by_the_server_are_stored_and_read_back()
        {
            // In force from yesterday to a week ahead, so both resources count today for every
            // skin.
            var resources = new[] { "Logo", "Background" }.Select((key, i) => new UiResource
            {
                Key = key, MultimediaId = 70 + i, SkinName = "All", TimeFrom = DateTime.Today.AddDays(-1), TimeTo = DateTime.Today.AddDays(7),
                Multimedia = new Multimedia { MultimediaId = 70 + i, MultimediaName = key + ".png", MultimediaCatalog = "UiResources" }
            }).ToList();
            var updated = false;

            Run("UpdateUiResources",
                new KioskCommand { KioskCommandID = 6, CommandID = (int)Enu_Command.UpdateUiResources },
                (path, body) => path.EndsWith("/UpdateUiResources") ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(resources)) : null,
                controller => controller.UiResourcesUpdated += (s, e) => updated = true);

            Assert.True(updated);
            // Sorted because the stored order is not fixed.
            Assert.Equal(new[] { "Background", "Logo" }, _layer.GetOverrideResources().Select(r => r.Key).OrderBy(k => k));
        }

        [Fact]
        public void Payment_methods_sent_by_the_server_are_stored_and_the_mapping_the_screens_read_is_refreshed()
        {
            var refreshed = false;

            var status = Run("UpdatePaymentMethods",
                new KioskCommand { KioskCommandID = 7, CommandID = (int)Enu_Command.UpdatePaymentMethods },
                (path, body) => path.EndsWith("/PaymentMethods/Types")
                    ? Encoding.UTF8.GetBytes("{\"ResponseCode\":100,\"PaymentMethodTypes\":[{\"PayMethodId\":3,\"PayMethodTypeId\":2,\"IsPaymentMethodVerified\":true}]}")
                    : null,
                controller =>
                {
                    // Installed in the scope's container before the handler runs, since the
                    // handler resolves its domain services from there.
                    DependencyManager.Container.Install(new AppConfigurator.DomainInstaller());
                    DependencyManager.Container.Register(Component.For<IPaymentMethodTypeManager>().Instance(
                        Fake.Of<IPaymentMethodTypeManager>(("RefreshMappingData", a => refreshed = true))));
                });

            Assert.Null(status.ErrorMessage);
            Assert.Equal(3, Assert.Single(_layer.GetPaymentMethodTypes()).PayMethodId);
            Assert.True(refreshed);
        }

        [Fact]
        public void A_picture_the_server_lacks_or_that_fails_its_md5_leaves_its_service_not_whole_with_its_result_code()
        {
            // Services 101, 102 and 103 are stored without their pictures; the server has 101's, lacks 102's and sends 103's with other content.
            var catalog = "Tests" + Guid.NewGuid().ToString("N");
            string md5;
            using (var hash = MD5.Create())
                md5 = BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes("picture"))).Replace("-", string.Empty);
            foreach (var id in new[] { 101, 102, 103 })
            {
                _layer.UpdateServiceData(new ServiceInfo
                {
                    Service = new Service
                    {
                        ServiceID = id, ServiceName = "Water", Activated = true, Currency = new Currency { CurrencyID = 980 },
                        ServicesGroup = new ServicesGroup { GroupID = 1 }, Provider = new Provider { ProviderID = 1 },
                        ServiceParams = new List<ServiceParams> { new ServiceParams { PageParamId = 1, PageParamType = 3, NumberValue = id - 30,
                            Multimedia = new Multimedia { MultimediaId = id - 30, MultimediaCatalog = catalog, MultimediaName = id + ".png", MultimediaMd5 = md5 } } }
                    },
                    PayCommissions = new List<Commission>()
                }, "hash-" + id);
            }

            try
            {
                // A separate file server: 101.png and 103.png answer 200, and every other picture
                // answers 404.
                using (var files = new StandInKioskApi((path, body) => path.EndsWith("/101.png") ? (200, "picture") : path.EndsWith("/103.png") ? (200, "other") : (404, string.Empty)))
                    Run("UpdateServices", new KioskCommand { KioskCommandID = 8, CommandID = (int)Enu_Command.UpdateServicesInfo },
                        (path, body) => path.EndsWith("/GetButtonsHashes/Zip") ? ArchiverSerializer.ArchiveObject(new List<ButtonHash>())
                            : path.EndsWith("/ServicesInfoHashZip") ? ArchiverSerializer.ArchiveObject(new[] { 101, 102, 103 }.Select(id => new ServiceInfoHash { ServiceId = id, ServiceHash = "hash-" + id }).ToList())
                            : null,
                        controller =>
                        {
                            // Set inside the scope, where the settings are the ones the downloader
                            // reads.
                            DependencyManager.Resolve<SettingsManager>().Settings.NetworkSettings.MultimediaServerURL = files.BaseUrl;
                            // Run already registered a fake downloader; IsDefault makes this real
                            // one the one that is resolved.
                            DependencyManager.Container.Register(Component.For<IMultimediaDownloadManager>().ImplementedBy<MultimediaDownloader>().IsDefault());
                        });

                Assert.Equal(new[] { 102, 103 }, _layer.NotValidServicesList.OrderBy(id => id));
                var logged = _layer.EventLogs.Select(e => e.BinData ?? string.Empty).ToList();
                // Log data reads ServId:<service>;<picture id>=<result code>;, so 102's picture 72
                // logs 404.
                Assert.Contains(logged, data => data.StartsWith("ServId:102;72=404;"));
                Assert.Contains(logged, data => data.StartsWith("ServId:103;73=" + MultimediaDownloader.Md5Mismatch + ";"));
                // Each service that is not whole also logs an entry of its id alone.
                Assert.Contains("ServId:102;", logged);
                Assert.Contains("ServId:103;", logged);
                Assert.DoesNotContain(logged, data => data.StartsWith("ServId:101;"));
            }
            finally
            {
                // The pictures were saved under the test's own catalog, which is removed whether
                // or not the asserts pass.
                Directory.Delete(Path.Combine(Multimedia.SystemDirectory, "Dispatcher", catalog), true);
            }
        }

        /// <summary>
        /// What the controller's command pass does with one command: the command is fetched from
        /// the stand-in through the real client, its handler (the one the pass's switch picks for
        /// its id) runs, and the status it sends back is returned. The pass itself starts with the
        /// planned connect, which reads the Windows account SID that Mono does not provide.
        /// </summary>
        private KioskCommand Run(string handler, KioskCommand kioskCommand,
            Func<string, byte[], byte[]> answer = null, Action<global::RemoteController.RemoteController> subscribe = null)
        {
            // Every status the handler posts is kept, and the end of Run requires exactly one.
            var statuses = new List<KioskCommand>();
            using (var server = new StandInUpdatesServer((path, body) =>
                   {
                       if (path.EndsWith("/Auth/Token"))
                           return Encoding.UTF8.GetBytes("{\"AccessToken\":\"6f1c2a9e-0000-4000-8000-000000000002\"}");
                       if (path.EndsWith("/Update/Command"))
                           return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(kioskCommand));
                       if (path.EndsWith("/CommandStatus/Zip"))
                       {
                           // The status body is a JSON byte array (base64) holding an archived
                           // KioskCommand.
                           statuses.Add(ArchiverSerializer.ExtractObject<KioskCommand>(JsonConvert.DeserializeObject<byte[]>(Encoding.UTF8.GetString(body))));
                           return new byte[0];
                       }
                       // A null from the test's handler, or a path it does not know, is answered
                       // with the JSON literal null.
                       return answer?.Invoke(path, body) ?? Encoding.UTF8.GetBytes("null");
                   }))
            using (new TestContainer())
            {
                var settings = DependencyManager.Resolve<SettingsManager>().Settings;
                settings.NetworkSettings.KioskApiURL = server.BaseUrl;
                // The scope's own container is the current one; the layer serves every DB interface used.
                DependencyManager.Container.Register(Component.For(typeof(IDBServiceManager), typeof(IDBMultimediaManager),
                    typeof(IDBCassetteManager), typeof(IDBKioskData), typeof(IExecuteQuery), typeof(IDBTerminalDataProvider),
                    typeof(IDBKioskEventManager), typeof(IDBEventManager), typeof(IDBButtonsManager), typeof(IDBUiResourcesManager),
                    typeof(IDBPaymentMethodManager)).Instance(_layer));
                DependencyManager.Container.Register(Component.For<IConnectionManager>().Instance(Fake.Of<IConnectionManager>()));
                DependencyManager.Container.Register(Component.For<IMultimediaDownloadManager>().Instance(Fake.Of<IMultimediaDownloadManager>()));

                var client = new KioskApiClient(settings.NetworkSettings.KioskApiURL, TerminalId, null, 5, new PersonalAreaSession(), null,
                    Fake.Of<IDBServerAddressManager>(("GetAddressesList", a => new Address[0])), _layer);
                // xunit sets its own context around the test method: the controller is built on none, as in PaymentsTests.
                var testContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                // CallEventsAsync = false raises events on the pass thread, so subscribers have
                // seen them by the time the join returns.
                var controller = new global::RemoteController.RemoteController { CallEventsAsync = false };
                SynchronizationContext.SetSynchronizationContext(testContext);
                subscribe?.Invoke(controller);
                var fetched = client.GetCommand();
                // The command goes through the real client's fetch and deserialization before the
                // handler sees it.
                SetField(controller, "command", fetched);
                // As the controller's Initialize leaves it, having read the kiosk properties.
                SetField(controller, "kioskData", _layer);
                // Handlers are picked by name and by a first IUpdatesService parameter; some also
                // take the command as a second parameter.
                var method = typeof(global::RemoteController.RemoteController).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Single(m => m.Name == handler && m.GetParameters().FirstOrDefault()?.ParameterType == typeof(Garvifen.TerminalServer.UpdatesService.IUpdatesService));
                var arguments = method.GetParameters().Length == 2 ? new object[] { client, fetched } : new object[] { client };

                Exception error = null;
                // A separate thread with a 60 s bound turns a hung handler into a failure instead
                // of a stalled run. The handler's own exception is unwrapped from the reflection
                // wrapper.
                var pass = new Thread(() =>
                {
                    try
                    {
                        method.Invoke(controller, arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        error = e.InnerException;
                    }
                });
                pass.Start();
                Assert.True(pass.Join(TimeSpan.FromSeconds(60)), "the command did not end");
                Assert.Null(error);
            }
            return Assert.Single(statuses);
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }

    /// <summary>
    /// A Kiosk.Api stand-in on a free loopback port whose answers are raw bytes (the services
    /// come as archives), given by the handler from the path and request body.
    /// </summary>
    internal sealed class StandInUpdatesServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, byte[], byte[]> _handler;

        public StandInUpdatesServer(Func<string, byte[], byte[]> handler)
        {
            _handler = handler;
            var port = StandInKioskApi.FreePort();
            // BaseUrl ends in /api, while the listener prefix is the root, so every path reaches
            // the handler.
            BaseUrl = "http://127.0.0.1:" + port + "/api";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    return;
                }
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                byte[] answer;
                try
                {
                    // The handler has to return bytes and never null. An exception it throws
                    // becomes a 500 with its message as the body.
                    answer = _handler(context.Request.Url.AbsolutePath, body);
                    context.Response.StatusCode = 200;
                }
                catch (Exception e)
                {
                    answer = Encoding.UTF8.GetBytes(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener unblocks GetContext in Serve.
            if (_listener.IsListening)
                _listener.Close();
        }
    }
}
