using System;
using System.Collections.Generic;
using System.Reflection;
using Dispatcher.Xaml.Communal;
using Dispatcher.Xaml.Communal.ViewModels;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Interfaces.ClientService;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The communal bill as the kiosk keeps it between screens (a template) and as the pages use it.
    /// </summary>
    [Collection("DependencyManager")]
    public class DispatcherCommunalTests
    {
        [Fact]
        public void Bill_kept_as_template_comes_back_whole()
        {
            var mapper = DispatcherStartTests.ProgramMapper;

            var bill = new CommunalInfo
            {
                CommunalUtilities = new List<CommunalUtility> { new CommunalUtility { PayAmount = 120.5m, UtilityToPay = true } },
                NeedEnterPeriod = true,
                DateFrom = new DateTime(2021, 3, 1)
            };

            var back = mapper.Map<CommunalInfo>(mapper.Map<CommunalTemplate>(bill));

            Assert.Equal(120.5m, Assert.Single(back.CommunalUtilities).PayAmount);
            Assert.True(back.NeedEnterPeriod);
            Assert.Equal(new DateTime(2021, 3, 1), back.DateFrom);
        }

        [Fact]
        public void The_bill_goes_on_once_the_ticked_utilitys_meters_are_saved()
        {
            var meter = new Counter { Tariff = 2m };
            var utility = new CommunalUtility { Name = "Water", PayAmount = 40m, Counters = new List<Counter> { meter } };
            var bill = new CommunalInfo { CommunalUtilities = new List<CommunalUtility> { utility, new CommunalUtility { Name = "Gas" } } };
            OnTheBill(bill, () =>
            {
                // The list page makes its view model anew each time it is loaded, over the bill
                // the client service keeps.
                bool NextOnTheList()
                {
                    var list = new CommunalItemsListViewModel();
                    Run(list, "LoadInfo", "NotifyServiceChagnged");
                    return list.CanExecuteNextCommand(null);
                }

                utility.UtilityToPay = true;
                Assert.False(NextOnTheList());

                // The counters page (WPF) edits copies of the meters, held by its CounterView items;
                // the meter card's input writes the sum typed into the copy's PaySum.
                var onThePage = new CounterView { Counter = meter.Copy() };
                onThePage.Counter.PaySum = 30m;
                Assert.False(NextOnTheList());

                // Save hands the edited copies back to the utility.
                utility.Counters = new List<Counter> { onThePage.Counter };
                Assert.True(NextOnTheList());
            });
        }

        [Fact]
        public void A_required_period_holds_the_bill_until_the_period_dialog_saves_it()
        {
            var bill = new CommunalInfo
            {
                RequiredEnterPeriod = true,
                CommunalUtilities = new List<CommunalUtility> { new CommunalUtility { Name = "Water", PayAmount = 40m, UtilityToPay = true } }
            };
            OnTheBill(bill, () =>
            {
                var list = new CommunalItemsListViewModel();
                Run(list, "LoadInfo", "NotifyServiceChagnged");
                Assert.False(list.CanExecuteNextCommand(null));

                // The list hands the period dialog the bill it shows; the dialog's Save writes the
                // typed dates to it, and its closing has the list work out Next again.
                bill.DateFrom = new DateTime(2021, 3, 1);
                Run(list, "NotifyServiceChagnged");
                Assert.False(list.CanExecuteNextCommand(null));

                bill.DateTo = new DateTime(2021, 3, 31);
                Run(list, "NotifyServiceChagnged");
                Assert.True(list.CanExecuteNextCommand(null));
            });
        }

        [Fact]
        public void The_amount_page_keeps_every_digit_typed()
        {
            var utility = new CommunalUtility { Name = "Water" };
            var amount = new EnterAmountPageViewModel(utility);

            // The pad adds each key to the text the input shows, which the view model gives back.
            foreach (var digit in "125")
                amount.AmountText += digit;

            Assert.Equal("125", amount.AmountText);
            Assert.Equal(125m, utility.PayAmount);
            Assert.True(utility.UtilityToPay);
        }

        /// <summary>
        /// Runs the body with the bill as the current client service's, where the list page reads it.
        /// </summary>
        private static void OnTheBill(CommunalInfo bill, Action body)
        {
            var item = Fake.Of<IClientService>(("get_CommunalInfoContext", a => bill));
            using (var scope = new TestContainer())
            {
                scope.Add(Fake.Of<IClientServiceManager>(("get_CurrentItem", a => item)));
                DispatcherMobileTests.ForgetResolved();
                try
                {
                    body();
                }
                finally
                {
                    DispatcherMobileTests.ForgetResolved();
                }
            }
        }

        /// <summary>
        /// Steps of the list's Initialize past its WPF part (UIDispatcher): reading the bill, working
        /// out whether Next may run.
        /// </summary>
        private static void Run(CommunalItemsListViewModel list, params string[] steps)
        {
            foreach (var step in steps)
                typeof(CommunalItemsListViewModel).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, null);
        }
    }
}
