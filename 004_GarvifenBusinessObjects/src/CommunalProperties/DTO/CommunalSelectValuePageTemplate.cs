using System.Collections.Generic;

namespace Garvifen.BusinessObjects.CommunalProperties.DTO
{
    /// <summary>
    /// A list to pick from, as the server sends it in "communal_select_value_page_template".
    /// Header and Title are text uids or texts.
    /// </summary>
    public class CommunalSelectValuePageTemplate
    {
        public string Header { get; set; }

        public string Title { get; set; }

        public InputIcon InputIcon { get; set; }

        public string SelectValueKey { get; set; }

        public List<SelectValue> SelectValues { get; set; }
    }
}
