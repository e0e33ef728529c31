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

        public int TextHeader { get; set; }

        /// <summary>
        /// Картинка способа в мультимедиа терминала.
        /// </summary>
        public int? MultimediaId { get; set; }

        public int? VerificationDocumentTypesHeaderPopup { get; set; }

        public IEnumerable<VerificationDocumentType> AvaliableVerificationDocumentTypes { get; set; }
    }
}
