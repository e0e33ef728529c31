using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// The kiosk API's reply on the verification generic page (VerificationMapperProfile).
    /// </summary>
    public class VerificationResponseData : IResponseData
    {
        public IEnumerable<Property> Properties { get; set; }

        public bool RefreshPage { get; set; }

        public bool HideHeader { get; set; }

        public string VerifiedClientFullName { get; set; }

        /// <summary>
        /// The verification page to open next (one of VerificationMethodName.VerificationQrPages).
        /// </summary>
        public string LoadNextVerificationPage { get; set; }

        public long? NewVerificationId { get; set; }
    }
}
