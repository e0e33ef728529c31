using System;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ClientServices;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Language;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, since TestContainer swaps the static
    /// DependencyManager.Container.
    /// </summary>
    [Collection("DependencyManager")]
    public class ClientServicesTests
    {
        [Fact]
        public void A_session_with_two_services_totals_their_sums_and_commissions()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                var manager = new ClientServiceManager();
                var context = new ClientServiceContext();
                scope.Add<IClientServiceManager>(manager);
                scope.Add<IClientServiceContext>(context);

                // LoadServiceOnly makes 101 the current item; AddService appends 102 and makes it
                // current.
                context.LoadServiceOnly(Service(101, 5m));
                manager.CurrentItem.UserMoneyInput = 100m;
                manager.AddService(Service(102, 2m));
                manager.CurrentItem.UserMoneyInput = 50m;

                Assert.Equal(2, manager.ClientServices.Count);
                Assert.Equal(102, manager.CurrentItem.ServiceId);
                Assert.Equal(150m, manager.TotalPaySum);
                // 100 + 5 fee + 50 + 2 fee = 157.
                Assert.Equal(157m, manager.GroupedTotalPaySumWithCommission);
            }
        }

        [Fact]
        public void What_the_client_types_is_sent_for_validation_and_a_validate_and_payment_value_with_the_payment()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                // Add returns its argument, so a double is registered and kept in one step.
                var manager = scope.Add<IClientServiceManager>(new ClientServiceManager());
                var context = scope.Add<IClientServiceContext>(new ClientServiceContext());
                context.LoadServiceOnly(Service(101, 5m));

                // As the input pages' bindings write it, and as the generic page stores a key that
                // the server names in validate_and_payment_keys.
                context.UserVariables["acc_number"] = "4411";
                context.UserVariables["tel_number"] = "380501234567";
                // Stored under the type ValidateAndPaymentParam, as a key the server names for
                // both validation and payment.
                context.AllVariables["iban", VariableType.ValidateAndPaymentParam] = "UA213223130000026007233566001";

                var service = manager.CurrentItem;
                Assert.Equal("4411", context.UserVariables["acc_number"]);
                // What is written through the context shows in the current item's Properties and
                // AccNumProperties.
                Assert.Equal("4411", service.Properties["acc_number"]);
                Assert.Equal("380501234567", service.Properties["tel_number"]);
                Assert.Equal("4411", service.AccNumProperties["acc_number"]);
                // The variables that the database layer stores as the payment's parameters.
                Assert.Contains("iban", service.Variables.Where(v => v.VarType.IsIsPaymentParam()).Select(v => v.Name));
            }
        }

        [Fact]
        public void Bound_totals_follow_a_changed_amount_and_cash_inserted_counts_against_a_known_amount()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                var manager = new ClientServiceManager();
                var context = new ClientServiceContext();
                scope.Add<IClientServiceManager>(manager);
                scope.Add<IClientServiceContext>(context);
                context.LoadServiceOnly(Service(101, 5m));
                var changed = new List<string>();
                // Changes made on the current item are expected to be raised by the manager as
                // changes of its totals.
                manager.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                manager.CurrentItem.UserMoneyInput = 100m;
                manager.CurrentItem.UserMoneyCash = 105m;
                manager.CurrentItem.TotalCashSum = 40m;

                Assert.Contains(nameof(manager.TotalPaySum), changed);
                Assert.Contains(nameof(manager.TotalPaySumWithCommission), changed);
                // 105 due in cash less 40 already inserted leaves 65.
                Assert.Equal(65m, manager.CurrentItem.MinRequiredCash);
            }
        }

        [Fact]
        public void Going_back_from_the_bank_entry_page_without_an_iban_stays_on_the_page()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                var manager = scope.Add<IClientServiceManager>(new ClientServiceManager());
                var context = scope.Add<IClientServiceContext>(new ClientServiceContext());
                context.LoadServiceOnly(Service(101, 5m));
                manager.CurrentItem.EntryPage = "BNK/UserEnter";

                // An empty page name means staying on the current page.
                Assert.Equal(string.Empty, context.GetPreviousPage(manager.CurrentItem));

                manager.CurrentItem["iban"] = "UA213223130000026007233566001";
                // With an iban set, the way back leads to the IBAN entry page.
                Assert.Equal("BNK/IbanEnterPage", context.GetPreviousPage(manager.CurrentItem));
            }
        }

        [Fact]
        public void A_verified_payment_method_lifts_the_limit_from_the_start()
        {
            using (var scope = new TestContainer())
            {
                // Only GetPaymentMethodType is faked: every payment method reads as verified.
                scope.Add(Fake.Of<IPaymentMethodTypeProvider>(
                    ("GetPaymentMethodType", a => new PaymentMethodType { IsPaymentMethodVerified = true })));
                scope.Add(Fake.Of<IDBKioskData>());
                var info = Service(101, 5m);
                info.Service.PayMaxVerified = 5000m;

                // The limit is read when the data is built, so PayMax is already PayMaxVerified.
                var service = new ClientServiceData(info);

                Assert.Equal(5000m, service.Service.Service.PayMax);
            }
        }

        /// <summary>
        /// A service of 101 or 102 with PayMin 1, PayMax 1000 and one fixed Terminal fee of
        /// commission.
        /// </summary>
        private static ServiceInfo Service(int id, decimal commission)
        {
            return new ServiceInfo
            {
                Service = new Service { ServiceID = id, Activated = true, PayMin = 1m, PayMax = 1000m },
                PayCommissions = new List<Commission>
                {
                    new Commission { ServiceID = id, CommissionSum = commission, PaymentMethod = PaymentMethod.Terminal.GetId() }
                }
            };
        }
    }

    /// <summary>
    /// Interface test doubles: the named members run the given function, all others return the
    /// default of their type.
    /// </summary>
    internal static class Fake
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// Members are matched by name alone: overloads share one body, a property getter is named
        /// get_ plus its name, and a name given twice makes ToDictionary throw.
        /// </summary>
        public static T Of<T>(params (string Name, Func<object[], object> Body)[] members) where T : class
        {
            return Generator.CreateInterfaceProxyWithoutTarget<T>(new Interceptor(members.ToDictionary(m => m.Name, m => m.Body)));
        }

        /// <summary>
        /// The component of the shared container, registered from create when it has none.
        /// </summary>
        public static T Shared<T>(Func<T> create) where T : class
        {
            // The shared container is made once; the second lock keeps two callers from
            // registering T twice, and create runs only when T is absent.
            lock (typeof(DependencyManager))
            {
                if (DependencyManager.Container == null)
                    DependencyManager.Container = new WindsorContainer();
            }
            lock (DependencyManager.Container)
            {
                if (!DependencyManager.Container.Kernel.HasComponent(typeof(T)))
                    DependencyManager.Container.Register(Component.For<T>().Instance(create()));
            }
            return DependencyManager.Resolve<T>();
        }

        private sealed class Interceptor : IInterceptor
        {
            private readonly Dictionary<string, Func<object[], object>> _members;

            public Interceptor(Dictionary<string, Func<object[], object>> members)
            {
                _members = members;
            }

            /// <summary>
            /// A member not named returns null for void and reference types, a Task included, and
            /// the type's default for value types.
            /// </summary>
            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                invocation.ReturnValue = _members.TryGetValue(invocation.Method.Name, out var body)
                    ? body(invocation.Arguments)
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }

    /// <summary>
    /// A container of the test's own over the shared one, in force until disposed: what the test
    /// adds is seen only by it, everything else comes from the shared container.
    /// </summary>
    internal sealed class TestContainer : IDisposable
    {
        /// <summary>
        /// The container that was current when this one was made, restored on Dispose.
        /// </summary>
        private readonly IWindsorContainer _shared;
        private readonly IWindsorContainer _own = new WindsorContainer();

        /// <summary>
        /// The test's container is a child of the current one, so what it lacks is resolved from
        /// its parent; code that reads DependencyManager.Container gets the test's container until
        /// Dispose.
        /// </summary>
        public TestContainer()
        {
            lock (typeof(DependencyManager))
            {
                _shared = DependencyManager.Container ?? (DependencyManager.Container = new WindsorContainer());
                _shared.AddChildContainer(_own);
                DependencyManager.Container = _own;
            }
        }

        public T Add<T>(T instance) where T : class
        {
            _own.Register(Component.For<T>().Instance(instance));
            return instance;
        }

        /// <summary>
        /// The services that the client services resolve, as test doubles.
        /// </summary>
        public void AddClientServiceFakes()
        {
            Add(Fake.Of<IDBKioskData>());
            Add(Fake.Of<IDBBillsManager>());
            Add(Fake.Of<ILanguageContext>());
            Add(Fake.Of<IAdProvider>());
            Add(Fake.Of<IPaymentMethodTypeProvider>());
            Add(Fake.Of<IServiceParametersProvider>());
        }

        /// <summary>
        /// Containers must be disposed in reverse order of creation, since each restores the one
        /// current when it was made.
        /// </summary>
        public void Dispose()
        {
            lock (typeof(DependencyManager))
            {
                // The shared container is restored before the test's own is detached, so the
                // static never names a container cut off from it.
                DependencyManager.Container = _shared;
                _shared.RemoveChildContainer(_own);
            }
        }
    }
}
