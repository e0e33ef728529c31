using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dispatcher.Xaml.Generic.Data;
using Dispatcher.Xaml.Generic.Data.Inputs;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Newtonsoft.Json;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The generic page's inputs, built from the server's fields with the profiles the program
    /// registers at start, and sent back as fields.
    /// </summary>
    public class DispatcherGenericMappingTests
    {
        private static IMapper CreateMapper()
        {
            // The program's own mapper, so the profiles tested are those registered at start.
            return DispatcherStartTests.ProgramMapper;
        }

        [Fact]
        public void ServerFieldsBecomeInputsThatGoBackAsFieldsWhenComplete()
        {
            IMapper mapper = CreateMapper();
            var fields = JsonConvert.DeserializeObject<List<Property>>(@"[
                {""Type"":""NumberProperty"",""Key"":""sum"",""Value"":""120.50"",""MaxSum"":100},
                {""Type"":""SelectProperty"",""Key"":""tariff"",""ItemsList"":[{""Key"":""1"",""Val"":""Day""}]},
                {""Type"":""InfoProperty"",""Key"":""note"",""IsRequired"":false},
                {""Type"":""OrdersProperty"",""Key"":""orders_products"",""Orders"":[{""Name"":""Water"",""Cost"":300,""PaidAmount"":120,""IsSelected"":true,""Products"":[]}]}]");

            List<BaseInput> inputs = mapper.Map<List<BaseInput>>(fields);

            var sum = Assert.IsType<NumberInput>(inputs[0]);
            var tariff = Assert.IsType<SelectInput>(inputs[1]);
            // 120.50 is over MaxSum 100, and the select has nothing picked yet.
            Assert.False(sum.IsComplete);
            Assert.False(tariff.IsComplete);
            // A field that is not required is complete as it comes.
            Assert.True(inputs[2].IsComplete);
            // 300 cost less 120 paid leaves 180 to pay.
            Assert.Equal(180, Assert.IsType<OrdersInput>(inputs[3]).TotalSumToPay);

            sum.Value = 99.5m;
            tariff.SelectedItem = tariff.ItemsList.Single();
            Assert.True(inputs.All(i => i.IsComplete));

            List<Property> sent = inputs.Select(mapper.Map<BaseInput, Property>).ToList();
            // The number goes out as "99.5", the select as its Val "Day", not its Key "1".
            Assert.Equal(new[] { "99.5", "Day" }, sent.Take(2).Select(p => p.SerializeValue()));
            Assert.Equal("Water", JsonConvert.DeserializeObject<List<OrderProducts>>(sent[3].SerializeValue()).Single().Name);
        }

        [Fact]
        public void VerificationErrorReplyGivesNoFields()
        {
            // An error reply with no response body gives no fields and no refresh.
            var reply = new KioskApiResult<VerificationValidateFieldsResponse>(new KioskApiResult { Error = true });

            var data = CreateMapper().Map<KioskApiResult<VerificationValidateFieldsResponse>, VerificationResponseData>(reply);

            Assert.Empty(data.Properties);
            Assert.False(data.RefreshPage);
        }
    }
}
