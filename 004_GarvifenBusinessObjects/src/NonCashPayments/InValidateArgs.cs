using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// A request to validate the requisites of a service.
    /// </summary>
    public class InValidateArgs
    {
        public int ServiceID { get; set; }

        public string RequestType { get; set; }

        public string CurrentLanguage { get; set; }

        public Dictionary<string, string> Props { get; set; }
    }
}
