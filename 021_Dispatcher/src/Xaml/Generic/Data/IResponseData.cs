using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// A server reply that the generic page is built from: the fields to show.
    /// </summary>
    public interface IResponseData
    {
        IEnumerable<Property> Properties { get; }
    }
}
