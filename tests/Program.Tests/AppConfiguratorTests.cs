using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AfterStartTasks;
using AppConfigurator;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Garvifen.BusinessObjects.Enums;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.UI;
using SettingsConfig;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The program's composition root, as App.Start runs it: DependencyConfigurator with the real
    /// installers, a test's own IUIManager in place of the WPF one, the real database layer on a
    /// temporary database keyed with a terminal certificate of the test's own, the servers
    /// pointed at this machine. Under Mono the WPF types the modules name come from the
    /// PresentationCore and PresentationFramework stand-ins beside the tests; nothing shows a
    /// window, so every module resolves.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class AppConfiguratorTests : IDisposable
    {
        private readonly IWindsorContainer _previous = DependencyManager.Container;
        private readonly IUIManager _uiManager = Fake.Of<IUIManager>();
        private readonly TestTerminal _terminal = new TestTerminal(5152, sharedServices: false);

        public void Dispose()
        {
            DependencyManager.Container = _previous;
            _terminal.Dispose();
        }

        [Fact]
        public void Every_registered_service_resolves_to_the_projects_own_class()
        {
            Within(60, () => DependencyConfigurator.RegisterDependencies(_uiManager));

            var kernel = DependencyManager.Container.Kernel;
            var failures = new List<string>();
            foreach (var handler in kernel.GetAssignableHandlers(typeof(object)))
                foreach (var service in handler.ComponentModel.Services.Where(s => s != typeof(IUIManager)))
                {
                    try
                    {
                        object component = null;
                        Within(10, () => component = kernel.Resolve(handler.ComponentModel.Name, service));
                        if (!service.IsInstanceOfType(component) || !IsOwn(component.GetType()))
                            failures.Add($"{service.Name}: {component.GetType().FullName}");
                    }
                    catch (Exception e)
                    {
                        failures.Add($"{service.Name}: {e.GetBaseException().Message}");
                    }
                }

            Assert.Empty(failures);
            // Every module the screens take from the program's ModuleContext is registered (the
            // validator and the variables come from other modules, not from the container).
            var handedOut = typeof(Dispatcher.App).Assembly.GetType("Dispatcher.Context.ModuleContext", true).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => p.PropertyType)
                .Where(t => t.IsInterface && t != typeof(Interfaces.CashValidator.ICashValidator) && t.Name != "IServiceVariableProxy");
            Assert.Empty(handedOut.Where(t => !kernel.HasComponent(t)).Select(t => t.Name));
            Assert.Same(_uiManager, DependencyManager.Resolve<IUIManager>());
            // The terminal certificate picks the real database layer for every database service.
            Assert.IsType<TerminalDbLayer>(DependencyManager.Resolve<IDBKioskData>());
            Assert.Same(DependencyManager.Resolve<IDBKioskData>(), DependencyManager.Resolve<IDBStatisticManager>());
            Assert.Same(SettingsManagerContainer.SettingsManager, DependencyManager.Resolve<SettingsManager>());
            Assert.True(DependencyManager.DependenciesOfType<GenericSkin.Interfaces.ISkin>().Count() > 1);
        }

        [Fact]
        public void Initialize_brings_the_modules_up_by_priority_and_UnregisterAndUninitialize_takes_them_down()
        {
            Within(60, () => DependencyConfigurator.RegisterDependencies(_uiManager));
            PointServersAtThisMachine();
            var log = new ConcurrentQueue<string>();
            var probes = new[]
            {
                new Probe("first", InitializePriority.Critical, log),
                new Probe("last", InitializePriority.Last, log),
                new Probe("unprioritized", InitializePriority.NotDefined, log)
            };
            foreach (var probe in probes)
                DependencyManager.Container.Register(Component.For<IInitializable>().Instance(probe).Named("probe." + probe.Name));

            Within(120, DependencyConfigurator.Initialize);

            // The modules without a priority start only once every prioritized one has finished.
            var order = log.ToList();
            Assert.True(order.IndexOf("unprioritized+") > order.IndexOf("first.") && order.IndexOf("unprioritized+") > order.IndexOf("last."), string.Join(" ", order));
            Assert.All(probes, p => Assert.True(p.IsInitialized));
            Assert.True(File.Exists(Path.Combine(TestTerminal.DbFolder, TerminalDbLayer.FileName)));
            Assert.True(DependencyManager.Resolve<IConnectionManager>() is IInitializable connection && connection.IsInitialized);
            Assert.True(DependencyManager.Resolve<IPaymentsReceiver>().IsInitialized);
            Assert.True(DependencyManager.DependenciesOfType<IInitializable>().OfType<AfterStartTasksRuner>().Single().IsInitialized);
            Assert.True(DependencyManager.Resolve<IAdvertisementPlayer>() is IInitializable player && player.IsInitialized);
            Assert.True(DependencyManager.Resolve<Interfaces.Watchers.IPingChecker>() is IInitializable pingChecker && pingChecker.IsInitialized);
            // No NFC reader is attached here, so its search manager stays down.
            Assert.False(((IInitializable)DependencyManager.Resolve<IDeviceSearchManager<INfcReader>>()).IsInitialized);

            Within(60, DependencyConfigurator.UnregisterAndUninitialize);

            Assert.Empty(DependencyManager.DependenciesOfType<IInitializable>().Where(m => m.IsInitialized).Select(m => m.GetType().Name));
        }

        [Fact]
        public void A_failing_prioritized_module_stops_Initialize_before_the_unprioritized_ones()
        {
            Within(60, () => DependencyConfigurator.RegisterDependencies(_uiManager));
            PointServersAtThisMachine();
            var log = new ConcurrentQueue<string>();
            var unprioritized = new Probe("unprioritized", InitializePriority.NotDefined, log);
            DependencyManager.Container.Register(
                Component.For<IInitializable>().Instance(new Probe("failing", InitializePriority.Critical, log, fail: true)).Named("probe.failing"),
                Component.For<IInitializable>().Instance(unprioritized).Named("probe.unprioritized"));

            var error = Assert.Throws<AggregateException>(() => Within(120, DependencyConfigurator.Initialize));

            Assert.Contains(error.Flatten().InnerExceptions, e => e.Message == "failing");
            Assert.False(unprioritized.IsInitialized);
            Within(60, DependencyConfigurator.UnregisterAndUninitialize);
        }

        private static bool IsOwn(Type type)
        {
            var name = type.Assembly.GetName().Name;
            return !type.Assembly.IsDynamic && name != "mscorlib" && !name.StartsWith("System") && !name.StartsWith("Castle");
        }

        /// <summary>
        /// The kiosk API and media servers on a closed port of this machine.
        /// </summary>
        private static void PointServersAtThisMachine()
        {
            var network = DependencyManager.Resolve<SettingsManager>().Settings.NetworkSettings;
            network.KioskApiURL = "http://127.0.0.1:9/api";
            network.MultimediaServerURL = "http://127.0.0.1:9/images";
            network.MultimediaFtpURL = "ftp://127.0.0.1:9/";
        }

        /// <summary>
        /// Runs the call on another thread and fails the test when it takes longer than the
        /// seconds given; its exception comes wrapped in an AggregateException.
        /// </summary>
        private static void Within(int seconds, Action action)
        {
            var task = Task.Run(action);
            if (!task.Wait(TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException($"Not done in {seconds} s");
        }

        private sealed class Probe : IInitializable
        {
            private readonly ConcurrentQueue<string> _log;
            private readonly bool _fail;

            public Probe(string name, InitializePriority priority, ConcurrentQueue<string> log, bool fail = false)
            {
                Name = name;
                InitPriority = priority;
                _log = log;
                _fail = fail;
            }

            public string Name { get; }

            public InitializePriority InitPriority { get; }

            public bool IsInitialized { get; private set; }

            public bool Initialize()
            {
                _log.Enqueue(Name + "+");
                Thread.Sleep(100);
                if (_fail)
                    throw new InvalidOperationException(Name);
                _log.Enqueue(Name + ".");
                return IsInitialized = true;
            }

            public void Uninitialize()
            {
                IsInitialized = false;
            }
        }
    }
}
