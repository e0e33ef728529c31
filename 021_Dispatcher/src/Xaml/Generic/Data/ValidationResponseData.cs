using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Utilities.DataStructures;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// The reply of a requisites validation for the service generic page (ValidationMapperProfile):
    /// the fields from "generic_properties_list" and a copy of the variables the server set, so
    /// flags read or cleared here do not touch the payment's own variables.
    /// </summary>
    public class ValidationResponseData : IResponseData
    {
        public IEnumerable<Property> Properties { get; set; }

        public BindableStorage Variables { get; set; }
    }
}
