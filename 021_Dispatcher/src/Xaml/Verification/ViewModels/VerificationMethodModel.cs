/*
 * Holds the display data of one verification method for the method-choice list, filled from the
 * business object with its picture already resolved.
 */
using System.Collections.Generic;
using Dispatcher.Controls;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Verification;

namespace Dispatcher.Xaml.Verification.ViewModels
{
    public class VerificationMethodModel
        : PageVM
    {
        #region Propperties 
        /// <summary>
        /// A value of 0 makes ChooseMethodViewModel reject the selection.
        /// </summary>
        public int VerificationTypeId { get; set; }
        public Multimedia Multimedia { get; set; }
        public int TextHeader { get; set; }
        public string VerificationMethodName { get; set; }
        public int? VerificationDocumentTypesHeaderPopup { get; set; }
        public IEnumerable<VerificationDocumentType> AvaliableVerificationDocumentTypes { get; set; }
        #endregion
    }
}
