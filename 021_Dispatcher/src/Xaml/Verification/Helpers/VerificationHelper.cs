using Dispatcher.Helpers;
using Dispatcher.Xaml.Generic;
using Dispatcher.Xaml.Generic.ViewModels;
using Dispatcher.Xaml.Verification.Popup;
using Dispatcher.Xaml.Verification.ViewModels;
using Garvifen.BusinessObjects;

namespace Dispatcher.Xaml.Verification.Helpers
{
    /// <summary>
    /// Opens the page of the verification method the client chose.
    /// </summary>
    public static class VerificationHelper
    {
        /// <summary>Seconds a QR popup of the verification stays open.</summary>
        private const int QrPopupTimeout = 180;

        /// <summary>
        /// Opens the choice of the document type, when the method offers a choice and the program
        /// has a page for it. The program has no document type page: false, the method's own page
        /// is opened.
        /// </summary>
        public static bool LoadSelectDocTypeVerificationPage(VerificationMethodModel method)
        {
            return false;
        }

        /// <summary>
        /// The Diia methods open their QR popup; any other method is filled in on the generic
        /// verification page.
        /// </summary>
        public static void LoadVerificationPageOrDefault(VerificationMethodModel method)
        {
            switch (method.VerificationMethodName)
            {
                case ValidationDataKey.VerificationMethodName.DiiaQr:
                    UIDispatcher.ShowMessageBox(new DiiaQr(method.VerificationTypeId), QrPopupTimeout, true, false, true);
                    break;
                case ValidationDataKey.VerificationMethodName.DiiaQrSign:
                    UIDispatcher.ShowMessageBox(new DiiaQrSign(method.VerificationTypeId), QrPopupTimeout, true, false, true);
                    break;
                case ValidationDataKey.VerificationMethodName.DiiaQrInTwoStep:
                    UIDispatcher.ShowMessageBox(new DiiaQrTwoStep(method.VerificationTypeId, true), QrPopupTimeout, true, false, true);
                    break;
                default:
                    UIDispatcher.LoadPage(UIDispatcher.GenericPage, new VerificationTypeModel { SelectedVerificationType = method.VerificationTypeId });
                    break;
            }
        }
    }
}
