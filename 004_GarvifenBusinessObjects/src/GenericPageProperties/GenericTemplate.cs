using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.GenericPageProperties
{
    /// <summary>
    /// The generic page as the service parameter "generic_template" describes it (JSON): the
    /// fields are built from it without asking the server.
    /// </summary>
    public class GenericTemplate
    {
        public List<Property> Properties { get; set; }
    }
}
