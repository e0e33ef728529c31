/*
 * AutoMapper profile converting OrderProducts to OrderProductsViewModel and back; the reverse map
 * relies only on default name matching.
 */
using AutoMapper;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MiddlewarePages.MapperProfile
{
    public class MiddlewareMapperProfile: Profile
    {
        public MiddlewareMapperProfile()
        {
            // Products is skipped by member mapping and filled afterwards with AddRange, so the
            // source products are appended to the view model's existing list instead of replacing
            // it.
            CreateMap<OrderProducts, Models.OrderProductsViewModel>()
                .ForMember(d => d.Products, opt => opt.Ignore())
                .ForMember(d => d.CommissionsOverride, opt => opt.MapFrom(src => src.CommissionsOverride))
                .ForMember(d => d.PayId, opt => opt.MapFrom(src => src.PayId))
                .ForMember(d => d.PayId, opt => opt.MapFrom(src => src.PayId))
                .AfterMap((s, d) => d.Products.AddRange(s.Products));

            CreateMap<Models.OrderProductsViewModel, OrderProducts>();
        }
    }
}
