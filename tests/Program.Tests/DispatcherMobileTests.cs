using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Garvifen.BusinessObjects.Service;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The mobile top-up search: the operator is the service whose "Phone"/"Codes" hold the code
    /// that the typed number starts with (the phone input hands it back as ActiveCode).
    /// </summary>
    [Collection("DependencyManager")]
    public class DispatcherMobileTests
    {
        [Fact]
        public void The_search_takes_the_operator_of_the_typed_code_and_only_then_lets_the_client_go_on()
        {
            var opened = new ServiceInfo { Service = new Service { ServiceID = 1 }, ButtonInfo = new ButtonInfo { ID = 5 } };
            var operators = new[] { Operator(10), Operator(11), Operator(12, activated: false) };
            var codes = new Dictionary<int, string> { { 10, "50|66" }, { 11, "67||50" }, { 12, "68" } };
            var item = Fake.Of<IClientService>(("get_Service", a => opened));
            using (var scope = new TestContainer())
            {
                scope.Add(Fake.Of<IClientServiceManager>(("get_CurrentItem", a => item)));
                scope.Add(Fake.Of<IClientServiceContext>());
                scope.Add(Fake.Of<IServiceDictionary>(("GetValue", a => codes[(int)a[0]])));
                scope.Add(Fake.Of<IDBServiceManager>(
                    ("GetBriefServiceInfoList", a => (int)a[0] == 5 ? operators.ToList() : null),
                    ("GetServiceInfo", a => operators.Single(o => o.Service.ServiceID == (int)a[0]))));
                ForgetResolved();
                try
                {
                    var type = typeof(Dispatcher.App).Assembly.GetType("Dispatcher.Xaml.MobileSearch.MobileSearchVM", true);
                    var search = System.Activator.CreateInstance(type, true);
                    var validate = (ICommand)type.GetProperty("ValidateCommand").GetValue(search);
                    void Typed(string code) => type.GetProperty("ActiveCode").SetValue(search, code);
                    bool Selects(ServiceInfo service) => SpinWait.SpinUntil(() => type.GetProperty("SelectedService").GetValue(search) == service, 5000);

                    // A code taken by an earlier operator stays with it; a switched-off one offers none.
                    Assert.Equal("50|66|67", type.GetProperty("AvailableCodes").GetValue(search));
                    type.GetProperty("IsPhoneNumberValid").SetValue(search, true);
                    Assert.False(validate.CanExecute(null));

                    Typed("67");
                    Assert.True(Selects(operators[1]));
                    Assert.True(validate.CanExecute(null));
                    Typed("50");
                    Assert.True(Selects(operators[0]));
                    // A code no operator holds falls back to the service the page was opened with.
                    Typed("68");
                    Assert.True(Selects(opened));
                }
                finally
                {
                    ForgetResolved();
                }
            }
        }

        private static ServiceInfo Operator(int id, bool activated = true)
        {
            return new ServiceInfo { Service = new Service { ServiceID = id, Activated = activated } };
        }

        /// <summary>
        /// The program's contexts keep what they first resolved; this has them resolve again from
        /// the container now in force.
        /// </summary>
        internal static void ForgetResolved()
        {
            foreach (var context in new[] { "Dispatcher.Context.ModuleContext", "Dispatcher.Context.DBContext" })
                foreach (var field in typeof(Dispatcher.App).Assembly.GetType(context, true).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.FieldType.IsInterface))
                    field.SetValue(null, null);
        }
    }
}
