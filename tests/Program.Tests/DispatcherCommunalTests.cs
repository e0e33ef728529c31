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
            var item = Fake.Of<IClientService>(("get_CommunalInfoContext", a => bill));
            using (var scope = new TestContainer())
            {
                scope.Add(Fake.Of<IClientServiceManager>(("get_CurrentItem", a => item)));
                DispatcherMobileTests.ForgetResolved();
                try
                {
                    // The list page makes its view model anew each time it is loaded, over the bill
                    // the client service keeps; Initialize's steps past its WPF part (UIDispatcher)
                    // read the bill and work out whether Next may run.
                    bool NextOnTheList()
                    {
                        var list = new CommunalItemsListViewModel();
                        foreach (var step in new[] { "LoadInfo", "NotifyServiceChagnged" })
                            typeof(CommunalItemsListViewModel).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, null);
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
                }
                finally
                {
                    DispatcherMobileTests.ForgetResolved();
                }
            }
        }
    }
}
