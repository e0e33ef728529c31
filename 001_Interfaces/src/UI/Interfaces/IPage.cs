/*
 * Contract every UI page meets. It covers the timeout, header and footer visibility flags,
 * validation hooks, barcode state, dialog result handling and a post-load step. It extends
 * ITimeoutNotifiable, so pages also receive TimerTimeout.
 */
using Interfaces.Device;
using Interfaces.RequisitesValidation;
using Interfaces.Event.Dialog;
using Garvifen.BusinessObjects.Validation;

namespace Interfaces.UI.Interfaces
{
    public interface IPage : ITimeoutNotifiable
    {
        int Timeout { get; set; }
        ValidationResult CurrentValidationResult { get; set; }
        bool NextButtonEnabled { get; set; }
        /// <summary>
        /// IsBarcodeReaded and SkipPageWhenReadingBarcode have no setter, so only the page itself
        /// decides them.
        /// </summary>
        bool IsBarcodeReaded { get; }
        bool SkipPageWhenReadingBarcode { get; }
        IRequisitesValidator RequisitesValidator { get; }

        bool ShowHeader { get; }

        bool ShowHeaderForSkin { get; }

        bool ShowHeaderLite { get; }

        bool ShowFooter { get; }

        bool ShowBankInfo { get; }

        bool ShowTimer { get; }

        bool ShowPreInfoMessageBox { get; set; }

        bool AnimationIsEnabled { get; set; }

        int FooterBackgroundZIndex { get; set; }

        bool ShowFooterBackground { get; }

        bool ShowFooterClock { get; }

        void PaymentsReceiverStateError();
        void ValidationChanged(ValidationResult result);
        void ValidationFinished(ValidationResult result);

        bool ShowPreinfo();
        
        bool UseBarcodeReder { get; }

        void HandleDialogResult(DialogEventArgs args);

        void RunAfterLoadPageTasks();
    }
}
