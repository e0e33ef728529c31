using System;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ClientServices;
using Garvifen.BusinessObjects;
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
    [Collection("DependencyManager")]
    public class ClientServicesTests
    {
        [Fact]
        public void A_session_with_two_services_totals_their_sums_and_commissions()
        {
            Fake.Shared(() => Fake.Of<IDBKioskData>());
            Fake.Shared(() => Fake.Of<IDBBillsManager>());
            Fake.Shared(() => Fake.Of<ILanguageContext>());
            Fake.Shared(() => Fake.Of<IAdProvider>());
            Fake.Shared(() => Fake.Of<IPaymentMethodTypeProvider>());
            Fake.Shared(() => Fake.Of<IServiceParametersProvider>());
            var manager = (ClientServiceManager)Fake.Shared<IClientServiceManager>(() => new ClientServiceManager());
            var context = (ClientServiceContext)Fake.Shared<IClientServiceContext>(() => new ClientServiceContext());

            context.LoadServiceOnly(Service(101, 5m));
            manager.CurrentItem.UserMoneyInput = 100m;
            manager.AddService(Service(102, 2m));
            manager.CurrentItem.UserMoneyInput = 50m;

            Assert.Equal(2, manager.ClientServices.Count);
            Assert.Equal(102, manager.CurrentItem.ServiceId);
            Assert.Equal(150m, manager.TotalPaySum);
            Assert.Equal(157m, manager.GroupedTotalPaySumWithCommission);
        }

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

        public static T Of<T>(params (string Name, Func<object[], object> Body)[] members) where T : class
        {
            return Generator.CreateInterfaceProxyWithoutTarget<T>(new Interceptor(members.ToDictionary(m => m.Name, m => m.Body)));
        }

        /// <summary>
        /// The component of the shared container, registered from create when it has none.
        /// </summary>
        public static T Shared<T>(Func<T> create) where T : class
        {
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

            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                invocation.ReturnValue = _members.TryGetValue(invocation.Method.Name, out var body)
                    ? body(invocation.Arguments)
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
