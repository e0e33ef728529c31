using AutoMapper;
using Dispatcher.Xaml.MultiplyServices.ViewModels;
using MeterData = Garvifen.BusinessObjects.Gioc.ItemData.Meter;

namespace Dispatcher.Xaml.Gioc.Models
{
    /// <summary>
    /// Maps the utilities (GIOC) item data to the models the pages edit, and back.
    /// </summary>
    public class GiocItemMapperProfile : Profile
    {
        public GiocItemMapperProfile()
        {
            CreateMap<MeterData, Meter>();
            CreateMap<Meter, MeterData>();
        }
    }
}
