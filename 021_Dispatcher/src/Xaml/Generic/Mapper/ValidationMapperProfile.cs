using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dispatcher.Xaml.Generic.Data;
using Interfaces.ClientService.Data;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Utilities.DataStructures;

namespace Dispatcher.Xaml.Generic.Mapper
{
    /// <summary>
    /// Reads the service generic page's reply from the payment variables after a requisites
    /// validation: the fields come as JSON in "generic_properties_list" (none when it is missing),
    /// and the variables are copied so the page's flags stay with the reply.
    /// </summary>
    public class ValidationMapperProfile : Profile
    {
        public const string PropertiesListKey = "generic_properties_list";

        public ValidationMapperProfile()
        {
            CreateMap<IServiceVariableProxy, ValidationResponseData>()
                .ForMember(d => d.Properties, opt => opt.MapFrom(s => s.JsonValueFor<List<Property>>(PropertiesListKey) ?? new List<Property>()))
                .ForMember(d => d.Variables, opt => opt.MapFrom(s => CopyVariables(s.Variables)));
        }

        private static BindableStorage CopyVariables(IEnumerable<Variable> variables)
        {
            var storage = new BindableStorage();

            foreach (Variable variable in variables ?? Enumerable.Empty<Variable>())
            {
                storage[variable.Name, variable.VarType] = variable.Value;
            }

            return storage;
        }
    }
}
