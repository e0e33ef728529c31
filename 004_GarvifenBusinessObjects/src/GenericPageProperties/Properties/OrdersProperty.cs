using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// Orders to pay; they are stored as the JSON list of OrderProducts.
    /// </summary>
    public class OrdersProperty : Property
    {
        public List<OrderProducts> Orders { get; set; }
        public bool HideTotalOrdersCount { get; set; }

        public override string SerializeValue()
        {
            return JsonConvert.SerializeObject(Orders);
        }
    }
}
