using AutoMapper;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;

namespace Dispatcher.Xaml.Communal.Mapper
{
    /// <summary>
    /// Maps of the communal pages: the bill kept as JSON, the select value page templates and
    /// the picked value sent for validation.
    /// </summary>
    public class CommunalMapperProfile : Profile
    {
        public CommunalMapperProfile()
        {
            CreateMap<CommunalTemplate, CommunalInfo>().ReverseMap();
            CreateMap<CommunalSelectValuePageTemplate, SelectValuePageData>();
            CreateMap<SelectValue, CommunalSelectValueDTO>();
        }
    }
}
