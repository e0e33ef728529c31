using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using AutoMapper;
using Dispatcher.Xaml.Generic.Data.Inputs;
using Dispatcher.Xaml.MiddlewarePages.Models;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Dispatcher.Xaml.Generic.Mapper
{
    /// <summary>
    /// Builds the page's inputs from the server's fields (each kind of Property to its input) and
    /// turns the inputs back into fields for sending. Values travel as text: sums with a point,
    /// dates as "dd.MM.yyyy", yes/no as "true"/"false".
    /// </summary>
    public class PropertiesMapperProfile : Profile
    {
        /// <summary>
        /// Both directions use this one format: the birth date map reads it and the reverse map
        /// writes it. For example, 5 March 1990 travels as "05.03.1990".
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy";

        public PropertiesMapperProfile()
        {
            // Each Include lets a map from a Property reference pick the derived map by runtime
            // type. A new kind of Property needs an Include here and its own CreateMap below.
            // ShowInput is left to the page.
            CreateMap<Property, BaseInput>()
                .ForMember(d => d.ShowInput, opt => opt.Ignore())
                .Include<SimpleProperty, SimpleInput>()
                .Include<NumberProperty, NumberInput>()
                .Include<DateProperty, DateInput>()
                .Include<BirthDateProperty, BirthDateInput>()
                .Include<PeriodProperty, PeriodInput>()
                .Include<LogicalProperty, LogicalInput>()
                .Include<InfoProperty, InfoData>()
                .Include<SelectProperty, SelectInput>()
                .Include<LookupListProperty, LookupListInput>()
                .Include<QrProperty, QrInput>()
                .Include<OrdersProperty, OrdersInput>()
                .Include<CounterProperty, CounterInput>()
                .Include<CountersProperty, CountersInput>();

            CreateMap<SimpleProperty, SimpleInput>();
            // Empty or unreadable text gives a null Value, not an exception.
            CreateMap<NumberProperty, NumberInput>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => ParseDecimal(s.Value)));
            CreateMap<DateProperty, DateInput>()
                .ForMember(d => d.Date, opt => opt.MapFrom(s => s.Value))
                .ForMember(d => d.DateValue, opt => opt.Ignore());
            // The three parts are skipped in the member pass and filled after it. When the text is
            // not a valid date they keep their defaults.
            CreateMap<BirthDateProperty, BirthDateInput>()
                .ForMember(d => d.Year, opt => opt.Ignore())
                .ForMember(d => d.Month, opt => opt.Ignore())
                .ForMember(d => d.Day, opt => opt.Ignore())
                .AfterMap((s, d) =>
                {
                    // Only the exact pattern passes. "31.02.1990" and "1990-03-05" both fail and
                    // leave Year, Month and Day untouched.
                    if (DateTime.TryParseExact(s.Value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    {
                        d.Year = date.Year;
                        d.Month = date.Month;
                        d.Day = date.Day;
                    }
                });
            CreateMap<PeriodProperty, PeriodInput>();
            // bool.TryParse ignores case, so "True" and "true" both work. Any other text gives
            // null.
            CreateMap<LogicalProperty, LogicalInput>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => ParseBool(s.Value)));
            CreateMap<InfoProperty, InfoData>();
            // SelectedItem stays empty: the client picks it again from the list.
            CreateMap<SelectProperty, SelectInput>()
                .ForMember(d => d.SelectedItem, opt => opt.Ignore());
            CreateMap<LookupListProperty, LookupListInput>()
                .ForMember(d => d.SelectedItem, opt => opt.Ignore());
            CreateMap<QrProperty, QrInput>();
            // The orders go through the context's mapper, so the nested order map comes from this
            // same configuration. Null Orders gives an empty BindingList, never null.
            CreateMap<OrdersProperty, OrdersInput>()
                .ForMember(d => d.Value, opt => opt.MapFrom((s, d, m, context) =>
                    new BindingList<OrderProductsViewModel>(context.Mapper.Map<List<OrderProductsViewModel>>(s.Orders ?? new List<OrderProducts>()))));
            CreateMap<CounterProperty, CounterInput>();
            CreateMap<CountersProperty, CountersInput>();

            // Derived maps that set no Value of their own inherit this Ignore.
            CreateMap<BaseInput, Property>()
                .ForMember(d => d.Value, opt => opt.Ignore())
                .Include<SimpleInput, SimpleProperty>()
                .Include<NumberInput, NumberProperty>()
                .Include<DateInput, DateProperty>()
                .Include<BirthDateInput, BirthDateProperty>()
                .Include<PeriodInput, PeriodProperty>()
                .Include<LogicalInput, LogicalProperty>()
                .Include<InfoData, InfoProperty>()
                .Include<SelectInput, SelectProperty>()
                .Include<LookupListInput, LookupListProperty>()
                .Include<QrInput, QrProperty>()
                .Include<OrdersInput, OrdersProperty>()
                .Include<CounterInput, CounterProperty>()
                .Include<CountersInput, CountersProperty>();

            CreateMap<SimpleInput, SimpleProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value));
            // Invariant culture writes 12.5m as "12.5" on any system locale. Null stays null.
            CreateMap<NumberInput, NumberProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value.HasValue ? s.Value.Value.ToString(CultureInfo.InvariantCulture) : null));
            CreateMap<DateInput, DateProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Date));
            // new DateTime throws for a day the month lacks, such as 31 with month 2. So the parts
            // must form a real date whenever IsInputComplete is true. Otherwise null is sent.
            CreateMap<BirthDateInput, BirthDateProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.IsInputComplete
                    ? new DateTime(s.Year.Value, s.Month.Value, s.Day.Value).ToString(DateFormat, CultureInfo.InvariantCulture)
                    : null));
            CreateMap<PeriodInput, PeriodProperty>();
            CreateMap<LogicalInput, LogicalProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value.HasValue ? (s.Value.Value ? "true" : "false") : null));
            CreateMap<InfoData, InfoProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value));
            CreateMap<SelectInput, SelectProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value));
            CreateMap<LookupListInput, LookupListProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value))
                .ForMember(d => d.PlaceHolderText, opt => opt.Ignore());
            CreateMap<QrInput, QrProperty>()
                .ForMember(d => d.Value, opt => opt.MapFrom(s => s.Value));
            CreateMap<OrdersInput, OrdersProperty>()
                .ForMember(d => d.Orders, opt => opt.MapFrom(s => s.Value));
            CreateMap<CounterInput, CounterProperty>();
            CreateMap<CountersInput, CountersProperty>();
        }

        private static decimal? ParseDecimal(string value)
        {
            // NumberStyles.Number allows a sign, a point and group commas, but no exponent or
            // currency. "1,234.5" gives 1234.5. Null or empty text gives null.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result)
                ? result
                : (decimal?)null;
        }

        private static bool? ParseBool(string value)
        {
            return bool.TryParse(value, out bool result) ? result : (bool?)null;
        }
    }
}
