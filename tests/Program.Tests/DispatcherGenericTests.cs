using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Dispatcher.Xaml.Generic.Data.Inputs;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Network.ServiceClients.Base;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The generic page's fields as the kiosk API sends them and as they are written into the
    /// payment variables.
    /// </summary>
    public class DispatcherGenericTests
    {
        [Fact]
        public void VerificationReplyFieldsAreReadAndSentBackByTheirKind()
        {
            // Each field's kind is read from Type.
            const string json = @"{""ResponseCode"":100,""Properties"":[
                {""Type"":""QrProperty"",""Key"":""qr"",""Value"":""qr-text"",""QrValidityPeriod"":180},
                {""Type"":""PeriodProperty"",""Key"":""period"",""Begin"":{""Value"":""01.03.2021""},""End"":{""Value"":""31.03.2021""}},
                {""Key"":""acc"",""Value"":""123""},
                {""Type"":""NoSuchProperty"",""Key"":""other""}]}";

            // Read through the serializer the REST client uses, not JsonConvert directly.
            var response = NewtonsoftJsonSerializer.Default.Deserialize<VerificationValidateFieldsResponse>(new RestResponse { Content = json });
            List<Property> properties = response.Properties.ToList();

            Assert.Equal(180, Assert.IsType<QrProperty>(properties[0]).QrValidityPeriod);
            // A period is written as begin and end joined by "-".
            Assert.Equal("01.03.2021-31.03.2021", properties[1].SerializeValue());
            // A field without a kind, or of a kind this kiosk does not know, is a plain text field.
            Assert.IsType<SimpleProperty>(properties[2]);
            Assert.IsType<SimpleProperty>(properties[3]);

            string sent = NewtonsoftJsonSerializer.Default.Serialize(properties);
            // Writing and reading back keeps each field's kind, so Type is written out with every
            // field.
            Assert.Equal(properties.Select(p => p.GetType()), JsonConvert.DeserializeObject<List<Property>>(sent).Select(p => p.GetType()));
        }

        [Fact]
        public void OrdersFieldIsWrittenAsTheOrdersList()
        {
            var property = new OrdersProperty
            {
                Key = "orders_products",
                Orders = new List<OrderProducts> { new OrderProducts { Name = "Water", Cost = 300, PaidAmount = 120, IsSelected = true } }
            };

            var stored = JsonConvert.DeserializeObject<List<OrderProducts>>(property.SerializeValue());

            // The stored Amount is Cost less PaidAmount: 300 − 120 = 180.
            Assert.Equal(180, Assert.Single(stored).Amount);
        }

        [Fact]
        public void NextOpensOnceARequiredPeriodIsEntered()
        {
            // The view model is found by name: GetType's true makes a wrong name throw, and
            // CreateInstance's true also allows a non-public constructor.
            var type = typeof(Dispatcher.App).Assembly.GetType("Dispatcher.Xaml.Generic.ViewModels.ServiceGenericPageViewModel", true);
            var page = Activator.CreateInstance(type, true);
            var fields = JsonConvert.DeserializeObject<List<Property>>(@"[{""Type"":""PeriodProperty"",""Key"":""period"",""IsRequired"":true,""Begin"":{},""End"":{}}]");
            var period = Assert.IsType<PeriodInput>(Assert.Single(DispatcherStartTests.ProgramMapper.Map<List<BaseInput>>(fields)));

            // CreateInputFields' steps past its WPF part: the fields become the page's list, which
            // the view model watches.
            var inputs = new BindingList<BaseInput> { period };
            // Inputs and its change handler are declared on the base type; the handler is
            // non-public.
            type.BaseType.GetProperty("Inputs").SetValue(page, inputs);
            inputs.ListChanged += (ListChangedEventHandler)Delegate.CreateDelegate(typeof(ListChangedEventHandler), page,
                type.BaseType.GetMethod("OnInputsOnListChanged", BindingFlags.NonPublic | BindingFlags.Instance));
            var next = (ICommand)type.GetProperty("NextCommand").GetValue(page);

            // The page's two date boxes write the period's ends.
            period.Begin.Date = "01.03.2021";
            // With only the begin date entered the required period is incomplete, so Next stays
            // off.
            Assert.False(next.CanExecute(null));
            period.End.Date = "31.03.2021";
            Assert.True(next.CanExecute(null));
        }

        [Fact]
        public void AChoiceCanBeClearedAfterAPick()
        {
            var select = new SelectInput { SelectedItem = new LiveValue { Key = "1", Val = "Day" } };
            var lookup = new LookupListInput { SelectedItem = new LiveValue { Key = "1", Val = "Day" } };

            // Clearing the pick leaves the input incomplete again.
            select.SelectedItem = null;
            lookup.SelectedItem = null;

            Assert.False(select.IsInputComplete);
            Assert.False(lookup.IsInputComplete);
        }
    }
}
