using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ClientServices;
using Dispatcher.Controls;
using Dispatcher.Controls.Primitive;
using Dispatcher.Xaml.Cashout.MonoQrCashout.ViewModels;
using Dispatcher.Xaml.CreditCard;
using Dispatcher.Xaml.InfoPages.ParameterModels;
using Dispatcher.Xaml.InfoPages.ViewModels;
using Dispatcher.Xaml.MultiplyServices.ViewModels;
using Dispatcher.Xaml.PaymentBatch.ViewModels;
using PaymentItem = Dispatcher.Xaml.PaymentBatch.ViewModels.PaymentItem;
using Dispatcher.Xaml.WebWindow.Models;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Interfaces.ClientService;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The rules of the payment screens that hold without WPF.
    /// </summary>
    [Collection("DependencyManager")]
    public class DispatcherPaymentFlowsTests
    {
        /// <summary>
        /// An empty list lets the page go on. Each CanExecute reads the current readings, so
        /// editing a meter already in the list changes the answer without adding or removing
        /// anything.
        /// </summary>
        [Fact]
        public void CountersPageGoesOnOnlyWhileNoNewReadingIsBelowTheOldOne()
        {
            var page = new CountersValidationInfoViewModel();
            Assert.True(page.GoNextCommand.CanExecute(null));

            // A reading equal to the old one counts as not below it.
            page.DataSource.Add(new Meter { Number = "1", OldValue = 120.5m, NewValue = 120.5m });
            var second = new Meter { Number = "2", OldValue = 300m, NewValue = 299.9m };
            page.DataSource.Add(second);
            // One meter below its old reading blocks the page: 299.9 is below 300.
            Assert.False(page.GoNextCommand.CanExecute(null));

            second.NewValue = 310m;
            Assert.True(page.GoNextCommand.CanExecute(null));
        }

        [Fact]
        public void QrPayoutIsClosedWhenItsCountdownRunsOut()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                var closed = 0;
                scope.Add(Fake.Of<IPaymentsReceiver>(("ClosePayout", a => { closed++; return null; })));
                scope.Add<IClientServiceManager>(new ClientServiceManager());
                scope.Add<IClientServiceContext>(new ClientServiceContext()).LoadServiceOnly(new ServiceInfo
                {
                    Service = new Service { ServiceID = 101, Activated = true, PayMin = 1m, PayMax = 1000m },
                    PayCommissions = new List<Commission>()
                });
                // ModuleContext keeps the first modules it resolves, so they are cleared before
                // the test and again after it. Then this scope's fakes are used, and they do not
                // outlive the scope.
                ForgetModules();
                try
                {
                    // The constructor starts the screen's timer, which needs WPF; the page's
                    // countdown calls TimerTimeout when it runs out.
                    var payout = (MonoQrCahoutViewModel)FormatterServices.GetUninitializedObject(typeof(MonoQrCahoutViewModel));
                    payout.TimerTimeout();

                    Assert.Equal(1, closed);
                    // Besides closing the payout, the timeout marks on the client service that the
                    // client was sent to the main menu.
                    Assert.Equal("1", PageVM.ClientService["moved_to_main_menu"]);
                }
                finally
                {
                    ForgetModules();
                }
            }
        }

        [Fact]
        public void WebPageSendsTheClientToTheServicesAndPrintsTheChecksItsScriptsAsk()
        {
            using (var scope = new TestContainer())
            {
                // The page subscribes to ConnectionBroken through the connection manager. The
                // handler is kept so the test can raise a lost connection itself.
                System.EventHandler broken = null;
                var servicesLoaded = 0;
                var printed = new List<string>();
                scope.Add(Fake.Of<IConnectionManager>(("add_ConnectionBroken", a => broken = (System.EventHandler)a[0])));
                scope.Add(Fake.Of<IUIManager>(("LoadServicesPage", a => servicesLoaded++)));
                scope.Add(Fake.Of<IPaymentsReceiver>(("PrintCheck", a => { printed.Add((string)a[0]); return true; })));
                // Called before and after the test, like ForgetModules, so this scope's fakes are
                // the ones resolved.
                DispatcherMobileTests.ForgetResolved();
                try
                {
                    var bridge = new HtmlBridge();
                    var page = new WebPageViewModel(bridge);
                    // The page answers a lost connection as a script's return to the payment menu.
                    page.ConnectionLost += (sender, e) => bridge.ReturnToPaymentMenu();

                    bridge.PrintCheck("check text");
                    bridge.ReturnToPaymentMenu();
                    bridge.InsertCharityMenu();
                    broken(null, System.EventArgs.Empty);

                    // Only the text the script passes is printed.
                    Assert.Equal(new[] { "check text" }, printed);
                    // Three services-page loads: the return to the payment menu, the charity menu
                    // and the lost connection.
                    Assert.Equal(3, servicesLoaded);
                }
                finally
                {
                    DispatcherMobileTests.ForgetResolved();
                }
            }
        }

        /// <summary>
        /// The screens' ModuleContext keeps the modules it resolved first: a test that reaches them
        /// starts and ends with none kept.
        /// </summary>
        private static void ForgetModules()
        {
            // ModuleContext is not public, so it is found by name. Passing true makes a renamed
            // type throw here rather than quietly skip the reset.
            var context = typeof(Dispatcher.App).Assembly.GetType("Dispatcher.Context.ModuleContext", true);
            // The fields are static, so a null target is used and each is reset to null.
            foreach (var field in new[] { "_paymentsReceiver", "_clientServiceManager", "_clientServiceContext" })
                context.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void PayingAgainIsOffWhenThePaymentIsNotFound()
        {
            // An empty list of payments means the payment was not found.
            var result = new ErrorPaymentInfoResultVM(new PaymentInfoResultModel { Payments = new List<Payment>() });

            Assert.False(result.PaymentFound);
            Assert.False(result.PayAgainCommand.CanExecute(null));
        }

        [Fact]
        public void CardPageNextIsOffOnAKioskWithoutACardReader()
        {
            using (var scope = new TestContainer())
            {
                scope.Add(Fake.Of<IPaymentsReceiver>());
                ForgetModules();
                try
                {
                    // A completed page still cannot go on when the receiver has no card reader.
                    var page = new CardReaderVM { IsComplete = true };

                    Assert.False(page.NextCommand.CanExecute(null));
                }
                finally
                {
                    ForgetModules();
                }
            }
        }

        [Fact]
        public void TheChangeButtonMakesAnItemTheChangeItemAndAPressOnItAgainUndoesIt()
        {
            // Each item's IsDelivery is read and written through this array, so the test sees
            // every item's flag at once.
            var delivery = new bool[2];
            var items = Enumerable.Range(0, 2).Select(i => new PaymentItem
            {
                ClientService = Fake.Of<IClientService>(("get_IsDelivery", a => delivery[i]), ("set_IsDelivery", a => delivery[i] = (bool)a[0]))
            }).ToList();
            // The constructor is skipped, and Paging is set by hand with a page size of 5 that
            // holds both items.
            var list = (PaymentsListViewModel)FormatterServices.GetUninitializedObject(typeof(PaymentsListViewModel));
            typeof(PaymentsListViewModel).GetProperty("Paging").SetValue(list, new PagingItems<PaymentItem>(items, 5));
            // ChangeCommandClick is private, so each press calls it through reflection.
            void Press(int i) => typeof(PaymentsListViewModel).GetMethod("ChangeCommandClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { items[i] });

            Press(0);
            Assert.Equal(new[] { true, false }, delivery);
            // Marking another item clears the one marked before: at most one item is the change
            // item.
            Press(1);
            Assert.Equal(new[] { false, true }, delivery);
            // Pressing the marked item again leaves no item marked.
            Press(1);
            Assert.Equal(new[] { false, false }, delivery);
        }
    }
}
