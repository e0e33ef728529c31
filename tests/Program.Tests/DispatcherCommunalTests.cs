using System;
using System.Collections.Generic;
using AutoMapper;
using Dispatcher.Xaml.Communal.Mapper;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The communal bill as the kiosk keeps it between screens (a template) and as the pages use it.
    /// </summary>
    public class DispatcherCommunalTests
    {
        [Fact]
        public void Bill_kept_as_template_comes_back_whole()
        {
            // The program checks its maps at start (App.InitializeMapper): a broken profile stops it there.
            var configuration = new MapperConfiguration(cfg => cfg.AddProfile<CommunalMapperProfile>());
            configuration.AssertConfigurationIsValid();
            var mapper = configuration.CreateMapper();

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
    }
}
