using System.Collections.Generic;
using AutoMapper;
using Dispatcher.Xaml.Generic.Data;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.GenericPageProperties.Responses;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

namespace Dispatcher.Xaml.Generic.Mapper
{
    /// <summary>
    /// The kiosk API's verification replies as the verification generic page reads them. A reply
    /// without data (an error) gives no fields and no values.
    /// </summary>
    public class VerificationMapperProfile : Profile
    {
        public VerificationMapperProfile()
        {
            // The ?? gives an empty list when Data has no Properties. Only the validate reply
            // below maps RefreshPage and VerifiedClientFullName; here they keep their defaults.
            CreateMap<KioskApiResult<VerificationFieldsToFillResponse>, VerificationResponseData>()
                .ForMember(d => d.Properties, opt => opt.MapFrom(s => s.Data.Properties ?? new List<Property>()))
                .ForMember(d => d.RefreshPage, opt => opt.Ignore())
                .ForMember(d => d.HideHeader, opt => opt.MapFrom(s => s.Data.HideHeader))
                .ForMember(d => d.VerifiedClientFullName, opt => opt.Ignore())
                .ForMember(d => d.LoadNextVerificationPage, opt => opt.MapFrom(s => s.Data.LoadNextVerificationPage))
                .ForMember(d => d.NewVerificationId, opt => opt.MapFrom(s => s.Data.NewVerificationId));

            // Same shape as the fields-to-fill map, plus the refresh flag and the client's full
            // name taken from the reply.
            CreateMap<KioskApiResult<VerificationValidateFieldsResponse>, VerificationResponseData>()
                .ForMember(d => d.Properties, opt => opt.MapFrom(s => s.Data.Properties ?? new List<Property>()))
                .ForMember(d => d.RefreshPage, opt => opt.MapFrom(s => s.Data.RefreshPage))
                .ForMember(d => d.HideHeader, opt => opt.MapFrom(s => s.Data.HideHeader))
                .ForMember(d => d.VerifiedClientFullName, opt => opt.MapFrom(s => s.Data.ClientFullName))
                .ForMember(d => d.LoadNextVerificationPage, opt => opt.MapFrom(s => s.Data.LoadNextVerificationPage))
                .ForMember(d => d.NewVerificationId, opt => opt.MapFrom(s => s.Data.NewVerificationId));

            // Null Values becomes an empty list, so the page can walk it without a null check.
            // OwnerKey is passed through as sent.
            CreateMap<KioskApiResult<VerificationLiveFieldsResponse>, RetrieveLiveValuesResponse>()
                .ForMember(d => d.OwnerKey, opt => opt.MapFrom(s => s.Data.OwnerKey))
                .ForMember(d => d.Values, opt => opt.MapFrom(s => s.Data.Values ?? new List<LiveValue>()));
        }
    }
}
