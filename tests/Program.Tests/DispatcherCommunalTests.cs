using System;
using System.Collections.Generic;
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
    }
}
