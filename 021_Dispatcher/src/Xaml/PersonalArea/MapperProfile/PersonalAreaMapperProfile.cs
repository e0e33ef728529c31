using AutoMapper;

namespace Dispatcher.Xaml.PersonalArea.MapperProfile
{
    /// <summary>
    /// Maps of the personal area. Its view models map nothing yet (the templates and payments are
    /// turned into client services by ClientServiceConverter), so the profile is empty.
    /// </summary>
    public class PersonalAreaMapperProfile : Profile
    {
    }
}
