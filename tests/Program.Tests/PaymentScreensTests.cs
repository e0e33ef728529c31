using System.Collections.Generic;
using System.Runtime.Serialization;
using Dispatcher.PageContext;
using Garvifen.BusinessObjects.PR;
using Interfaces.ClientService;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The entry checks of the payment screens (card number, IBAN and tax number pages) and the
    /// receiver states in which a card read is ignored; the services page's group strip.
    /// </summary>
    [Collection("DependencyManager")]
    public class PaymentScreensTests
    {
        [Theory]
        [InlineData("4111111111111111", true)]
        [InlineData("4111 1111 1111 1111", true)]
        [InlineData("4111111111111112", false)]   // Luhn checksum off by one
        [InlineData("41111111111", false)]        // too short
        [InlineData("4111x11111111111", false)]
        [InlineData("", false)]
        public void CardNumberPageAcceptsOnlyLuhnValidNumbers(string number, bool valid)
        {
            Assert.Equal(valid, AccountsValidator.CheckCardNumber(number));
        }

        [Theory]
        [InlineData("UA213223130000026007233566001", true)]
        [InlineData("ua21 3223 1300 0002 6007 2335 6600 1", true)]
        [InlineData("UA213223130000026007233566002", false)] // one digit changed
        [InlineData("UA223223130000026007233566001", false)] // wrong check digits
        [InlineData("UA21322313", false)]
        [InlineData(null, false)]
        public void IbanPagesAcceptOnlyIbansWithAValidChecksum(string iban, bool valid)
        {
            Assert.Equal(valid, AccountsValidator.ValidateBankAccount(iban));
        }

        [Theory]
        [InlineData("14360570", true)]    // EDRPOU, weights from 1
        [InlineData("40000006", true)]    // EDRPOU between 30000000 and 60000000, weights from 7
        [InlineData("3012301239", true)]  // personal taxpayer number
        [InlineData("14360571", false)]
        [InlineData("3012301238", false)]
        [InlineData("123456789", false)]  // neither 8 nor 10 digits
        [InlineData("1436O570", false)]
        public void TaxNumberPagesCheckTheControlDigit(string code, bool valid)
        {
            Assert.Equal(valid, GovCodesValidator.CheckIfInnInStrValid(code));
        }

        [Theory]
        [InlineData(PrState.Receiving, true)]
        [InlineData(PrState.Idle, false)]
        public void CardReadIsIgnoredWhileMoneyIsTaken(PrState state, bool blocked)
        {
            Assert.Equal(blocked, state.IsBlockedNfcReadPrState());
        }

        /// <summary>Outside multi-service mode eight slots show seven groups and Others, which pages on.</summary>
        [Fact]
        public void OthersOnTheServicesPageReachesEveryGroupThenTheFirstAgain()
        {
            using (var scope = new TestContainer())
            {
                scope.Add(Fake.Of<IClientServiceContext>());
                DispatcherMobileTests.ForgetResolved();
                try
                {
                    var page = (ServicesPageContext)FormatterServices.GetUninitializedObject(typeof(ServicesPageContext));
                    page.DisplayGroupCount = 8;
                    page.GroupsCount = 15;
                    var offsets = new List<int>();
                    for (var i = 0; i < 3; i++)
                    {
                        page.GroupId = ServicesPageContext.OthersGroupId;
                        offsets.Add(page.GroupOffset);
                    }
                    Assert.Equal(new[] { 7, 14, 0 }, offsets);
                }
                finally
                {
                    DispatcherMobileTests.ForgetResolved();
                }
            }
        }
    }
}
