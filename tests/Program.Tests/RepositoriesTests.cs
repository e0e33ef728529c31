using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Service;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Repositories;
using Repositories.Dictionary;
using Repositories.Language;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in one collection run one at a time, so no other class replaces the static container
    /// while this one uses it.
    /// </summary>
    [Collection("DependencyManager")]
    public class RepositoriesTests
    {
        // Each test takes its doubles from a container of its own, not from one an earlier test class left behind.
        public RepositoriesTests()
        {
            Utilities.DependencyManager.Container = new Castle.Windsor.WindsorContainer();
        }

        [Fact]
        public void A_text_comes_back_in_the_chosen_language_and_a_missing_one_takes_the_fallback()
        {
            Fake.Shared(() => Fake.Of<IDBKioskData>());
            Fake.Shared(() => Fake.Of<IClientServiceContext>());
            Fake.Shared(() => Fake.Of<IClientServiceManager>());
            // Kept so the finally block can restore the thread's UI culture, which the
            // ChangeLanguage calls below may switch.
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            var terminal = new TestTerminal(5153);
            try
            {
                // Stored as the server's languages command stores them: lang_id 1 Ukrainian, 3 English.
                var layer = Fake.Shared<IDBLanguageManager>(terminal.Open);
                layer.UpdateLanguages(new List<ServicePageLangParam>
                {
                    new ServicePageLangParam { LangID = 1, LangDictID = 100, Value = "Сплатити" },
                    new ServicePageLangParam { LangID = 3, LangDictID = 100, Value = "Pay" }
                });
                var context = new LanguageContext();
                context.RegisterDictionary(CultureInfo.GetCultureInfo("uk-UA"));
                context.RegisterDictionary(CultureInfo.GetCultureInfo("en-US"));

                Assert.True(context.ChangeLanguage("uk-UA"));
                Assert.Equal("Сплатити", context.Translate(100));
                Assert.True(context.ChangeLanguage("en-US"));
                Assert.Equal("Pay", context.Translate(100));
                // Display properties without an entry of their own reuse the element's Text.
                Assert.Equal("Pay", context.Translate(100, "Content", null));

                // An unknown uid yields a visible "UID = <n>" text, while the overload taking a
                // default returns that default for an unknown uid and for text that is no number.
                Assert.Equal("UID = 404", context.Translate(404));
                Assert.Equal("Back", context.Translate("404", "Back"));
                Assert.Equal("Back", context.Translate("not a uid", "Back"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                terminal.Dispose();
            }
        }

        [Fact]
        public void The_service_dictionary_finds_services_by_their_parameters()
        {
            var services = XDocument.Parse(@"
<Services>
  <Service Id='7' Active='true'>
    <Param Name='EntryPage'>Mobile/Mobile_PhoneEnter</Param>
    <Param Name='AdditionalServiceSortOrder' Number='2' />
    <Param Name='MaxAmount'>500</Param>
    <Group Value='Phone'><Param Name='Codes'>067,097</Param></Group>
  </Service>
  <Service Id='8' Active='true'>
    <Param Name='EntryPage'>Mobile/Mobile_PhoneEnter</Param>
    <Param Name='AdditionalServiceSortOrder' Number='1' />
    <Group Value='Phone'><Param Name='Codes'>050</Param></Group>
  </Service>
  <Service Id='9' Active='false'>
    <Param Name='EntryPage'>Mobile/Mobile_PhoneEnter</Param>
    <Param Name='AdditionalServiceSortOrder' Number='3' />
    <Group Value='Phone'><Param Name='Codes'>063</Param></Group>
  </Service>
</Services>").Root.Elements("Service").ToDictionary(s => (int)s.Attribute("Id"));
            // GetServiceInfo reads the Active attribute of the service whose ID is its first
            // argument. An ID missing from the XML throws KeyNotFoundException from the indexer.
            Fake.Shared(() => Fake.Of<IDBServiceManager>(
                ("get_ServiceDataDictionary", _ => services.ToDictionary(s => s.Key, s => s.Value.Elements().Select(XmlParameter.From).ToArray())),
                ("GetServiceInfo", a => new ServiceInfo
                {
                    Service = new Service { ServiceID = (int)a[0], Activated = (bool)services[(int)a[0]].Attribute("Active"), PayMin = 1m, PayMax = 1000m },
                    PayCommissions = new List<Commission>()
                })));
            var dictionary = new XmlServiceDictionary();

            // The lookups below read what Load fills in, so it must run first.
            dictionary.Load();

            Assert.Equal(7, dictionary.FindMobileAdditionalService("097", isExactCode: true).ID);
            Assert.Equal(8, dictionary.FindMobileAdditionalService("050", isExactCode: true).ID);
            // An inactive service is never offered.
            Assert.Null(dictionary.FindMobileAdditionalService("063", isExactCode: true));
            // Ordered by the Number of AdditionalServiceSortOrder: service 8 (1) before 7 (2),
            // while 9 (3) drops out as inactive.
            Assert.Equal(new[] { 8, 7 }, dictionary.GetServicesByPage("Mobile/Mobile_PhoneEnter").Select(s => s.ID));
            Assert.Equal(500, dictionary.GetValue<int>(7, "MaxAmount"));
            Assert.Equal("067,097", dictionary.GetValue<string>(7, "Phone", "Codes"));
            // Service 8 has no MaxAmount, so the default passed in, 100, comes back.
            Assert.Equal(100, dictionary.GetValue(8, string.Empty, "MaxAmount", 100));
        }

        [Fact]
        public void The_ad_provider_shows_the_ads_in_turn_and_skips_expired_ones()
        {
            var now = DateTime.Now;
            var ads = new List<TerminalAd>
            {
                Ad(1, now.AddDays(-1), now.AddDays(1)),
                Ad(2, now.AddDays(-2), now.AddDays(-1)),
                Ad(3, now.AddDays(-1), now.AddDays(1)),
                Ad(4, now.AddDays(1), now.AddDays(2))
            };
            // Counts the log calls. The 10 second wait keeps a lost call from hanging the test.
            var logged = new SemaphoreSlim(0);
            var provider = new AdProvider(
                Fake.Of<IDbAdManager>(("get_Ads", _ => ads)),
                Fake.Of<IDBKioskData>(("GetKioskProperty", a => (KioskPropertyKeys)a[0] == KioskPropertyKeys.IsAdEnabled ? "1" : "15")),
                Fake.Of<IDBEventManager>(("AddToEventLog", _ => { logged.Release(); return null; })));

            var shown = new List<int>();
            for (var i = 0; i < 3; i++)
            {
                shown.Add(provider.Get(AdPlace.Default).AdId);
                // Each showing is counted and logged on a pool thread.
                Assert.True(logged.Wait(TimeSpan.FromSeconds(10)));
            }

            // Ad 2 ended yesterday and ad 4 starts tomorrow, so the rotation runs over 1 and 3
            // only and wraps back to 1 on the third call.
            Assert.Equal(new[] { 1, 3, 1 }, shown);
            // Ad() starts every count at 50 and each showing takes one off: ad 1 is shown twice
            // (50 to 48) and ad 3 once (50 to 49).
            Assert.Equal(new long[] { 48, 49 }, new[] { ads[0].NumberOfShowing, ads[2].NumberOfShowing });
            // No ad has data for this place, so nothing is offered.
            Assert.Null(provider.Get(AdPlace.OP223_PayInfo));
        }

        [Fact]
        public void A_place_with_only_tagged_ads_has_no_ad_to_show_while_no_tag_is_set()
        {
            var now = DateTime.Now;
            var tagged = Ad(5, now.AddDays(-1), now.AddDays(1));
            tagged.Tags = "promo";
            var carousel = new AdCarousel(new List<TerminalAd> { tagged });

            // While Tags is unset, a tagged ad counts as absent from its place.
            Assert.False(carousel.ContainsAd(AdPlace.Default, null));
            Assert.Null(carousel.TakeFor(AdPlace.Default, null));
            carousel.Tags = new List<string> { "promo" };
            Assert.True(carousel.ContainsAd(AdPlace.Default, null));
            // AdDataId is the ad id times ten: 5 * 10 = 50.
            Assert.Equal(50, carousel.TakeFor(AdPlace.Default, null).AdDataId);
        }

        private static TerminalAd Ad(int id, DateTime from, DateTime to)
        {
            return new TerminalAd
            {
                AdId = id,
                DateFrom = from,
                DateTo = to,
                NumberOfShowing = 50,
                Data = new List<AdData> { new AdData { AdDataId = id * 10, AdId = id, AdPlace = AdPlace.Default } },
                Services = new List<int>(),
                ExceptableServices = new List<int>()
            };
        }

        /// <summary>
        /// A service parameter read from the test's XML: Param elements are plain, other elements
        /// complex with their children inside.
        /// </summary>
        private sealed class XmlParameter : IServiceParameter
        {
            public static IServiceParameter From(XElement e)
            {
                // Any element other than Param is complex. For example, <Group Value='Phone'>
                // gives Name "Group", StringValue "Phone" and one inner Codes parameter.
                var complex = e.Name != "Param";
                return new XmlParameter
                {
                    Name = complex ? e.Name.LocalName : (string)e.Attribute("Name"),
                    StringValue = complex ? (string)e.Attribute("Value") : e.Value,
                    NumberValue = (decimal?)e.Attribute("Number"),
                    InnerParameters = complex ? e.Elements().Select(From).ToList() : new List<IServiceParameter>()
                };
            }

            public int ParameterId => 0;
            public int Type => 0;
            public string Name { get; private set; }
            public string StringValue { get; private set; }
            public bool IsImage => false;
            public decimal? NumberValue { get; private set; }
            /// <summary>
            /// Derived from the children, so a complex element with no children reports false.
            /// </summary>
            public bool IsComplex => InnerParameters.Count > 0;
            public List<IServiceParameter> InnerParameters { get; private set; }
        }
    }
}
