using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Newtonsoft.Json;
using Xunit;

namespace Program.Tests
{
    public class BusinessObjectsTests
    {
        /// <summary>
        /// A fixed time, so the time windows of the rules do not depend on when the test runs.
        /// </summary>
        private static readonly DateTime Noon = new DateTime(2026, 3, 10, 12, 0, 0);

        [Fact]
        public void CommissionIsReadFromServerJsonByItsDataMemberNames()
        {
            // The keys are the server's data member names (commId, commRate), not the property
            // names; PaymentMethod comes as a name and is stored as its id.
            var commission = JsonConvert.DeserializeObject<Commission>(
                "{\"commId\":5,\"serviceId\":12,\"amountFrom\":100,\"amountTo\":1000,\"commRate\":0.01,\"commSum\":2,\"PaymentMethod\":\"Card\"}");

            Assert.Equal(5m, commission.CommissionID);
            Assert.Equal(12, commission.ServiceID);
            Assert.Equal(100m, commission.AmountFrom);
            Assert.Equal(1000m, commission.AmountTo);
            Assert.Equal(0.01m, commission.CommissionRate);
            Assert.Equal(2m, commission.CommissionSum);
            Assert.Equal(PaymentMethod.Card.GetId(), commission.PaymentMethod);

            // An explicit PayMethodId wins over the method name.
            var byId = JsonConvert.DeserializeObject<Commission>("{\"PayMethodId\":7,\"PaymentMethod\":\"Card\"}");
            Assert.Equal(7, byId.PaymentMethod);
        }

        [Fact]
        public void StandardCommissionUsesTheRuleForTheSumAndTimeWithItsBounds()
        {
            var night = new Commission { AmountFrom = 0, CommissionSum = 1, TimeFrom = Noon.Date.AddHours(22), TimeTo = Noon.Date.AddHours(23) };
            var small = new Commission { AmountFrom = 0, AmountTo = 500, CommissionSum = 5 };
            var large = new Commission { AmountFrom = 500.01m, CommissionRate = 0.02m, CommissionMin = 15, CommissionMax = 50 };
            var rules = new List<Commission> { night, small, large };
            var processor = new CommissionProcessorStandart();

            // 200 at noon: the night rule's 22 to 23 window does not hold, and 200 falls in
            // small's 0 to 500, so the fee is 5.
            Assert.Equal(5m, processor.CommissionByPaySum(rules, 200, Noon, out var used, false));
            Assert.Same(small, used);
            // At 22:30 the night rule holds and gives 1, not small's 5.
            Assert.Equal(1m, processor.CommissionByPaySum(rules, 200, Noon.Date.AddHours(22.5), false));
            // 1000 × 0.02 = 20, within 15 to 50; 600 × 0.02 = 12 rises to the minimum 15; 5000 ×
            // 0.02 = 100 is cut to the maximum 50.
            Assert.Equal(20m, processor.CommissionByPaySum(rules, 1000, Noon, false));
            Assert.Equal(15m, processor.CommissionByPaySum(rules, 600, Noon, false));
            Assert.Equal(50m, processor.CommissionByPaySum(rules, 5000, Noon, false));
            // From cash the fee never exceeds the cash itself.
            Assert.Equal(3m, processor.CommissionByCashSum(new List<Commission> { new Commission { CommissionSum = 10 } }, 3, Noon, false));
        }

        [Fact]
        public void VatCommissionSplitsCashSoThatPaymentPlusItsFeeIsTheCash()
        {
            var lower = new Commission { AmountFrom = 0, AmountTo = 100, CommissionSum = 3 };
            var upper = new Commission { AmountFrom = 100.01m, CommissionSum = 10 };
            var rules = new List<Commission> { lower, upper };

            // 103 falls in the upper bracket, but 93 paid + 10 fee does not add up: the lower
            // bracket's 100 + 3 does.
            var fee = new CommissionProcessorVat().CommissionByCashSum(rules, 103, Noon, out var used, false);

            Assert.Equal(3m, fee);
            Assert.Same(lower, used);
            // The standard processor takes the bracket of the cash itself: 103 falls in upper, so
            // the fee is 10.
            Assert.Equal(10m, new CommissionProcessorStandart().CommissionByCashSum(rules, 103, Noon, false));
        }

        [Fact]
        public void ServicePayMaxIsCappedForAnUnconfirmedClient()
        {
            var service = new Service { PayMax = 15000, MaxNonIdentifiedSum = 5000, UseMaxNonIdentifiedSum = true };
            // For an unconfirmed client PayMax reads MaxNonIdentifiedSum once
            // UseMaxNonIdentifiedSum is set.
            Assert.Equal(5000m, service.PayMax);

            service.IsClientConfirmed = true;
            Assert.Equal(15000m, service.PayMax);
        }

        [Fact]
        public void PopupContentIsSplitIntoTextQrAndImage()
        {
            // The wrapping tag comes back through wrapper; the text, the qr and the img tags
            // become one segment each, in order.
            var segments = PopupContentParser.Parse("<c>Scan to pay<qr>https://pay.example/1</qr><img>data:image/png;base64,AAEC</img></c>", out var wrapper);

            Assert.Equal("c", wrapper);
            Assert.Equal(new[] { PopupContentKind.Text, PopupContentKind.QrCode, PopupContentKind.Image }, segments.Select(s => s.Kind).ToArray());
            Assert.Equal("https://pay.example/1", segments[1].Value);
            Assert.Equal(new byte[] { 0, 1, 2 }, PopupContentParser.DecodeImage(segments[2].Value));
            // Text that is not base64 gives null rather than an exception.
            Assert.Null(PopupContentParser.DecodeImage("not base64!"));
        }
    }
}
