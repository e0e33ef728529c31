using System.Collections.Generic;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    /// <summary>
    /// What a select value page shows: its texts, the icon of its entries and the values.
    /// </summary>
    public class SelectValuePageData
    {
        public string Header { get; set; }

        public string Title { get; set; }

        public InputIcon InputIcon { get; set; }

        public string SelectValueKey { get; set; }

        public List<SelectValue> SelectValues { get; set; }
    }
}
