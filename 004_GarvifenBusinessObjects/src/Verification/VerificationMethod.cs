using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Verification
{
    /// <summary>
    /// Способ верификации клиента, предложенный сервером.
    /// </summary>
    public class VerificationMethod
    {
        public int VerificationTypeId { get; set; }

        public string VerificationMethodName { get; set; }

        public string TextHeader { get; set; }

        /// <summary>
        /// Картинка способа в мультимедиа терминала.
        /// </summary>
        public int? MultimediaId { get; set; }

        public string VerificationDocumentTypesHeaderPopup { get; set; }

        public IEnumerable<VerificationDocumentType> AvaliableVerificationDocumentTypes { get; set; }
    }
}
