/*
 * This view model backs the payment lookup result. Built from a result model, it publishes the
 * payments found and, when verification is present and allowed, the verification methods to choose
 * from. Initialize starts the loading on a background thread. Whether loading succeeds, fails or
 * has no model, it ends by waiting on the client service manager's validation ad and closing the
 * dialog window. Selecting a method opens its document-type page or, failing that, its
 * verification page.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Context;
using Dispatcher.Xaml.InfoPages.ParameterModels;
using Dispatcher.Xaml.Verification.Helpers;
using Dispatcher.Xaml.Verification.ViewModels;
using Interfaces.DB;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Verification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.ViewModels
{
    public class PaymentInfoResultViewModel : PageVM, IInitializableModel
    {
        private readonly IDBMultimediaManager _multimediaDb;
        private readonly Interfaces.IVerificationProcess _verificationProcess;

        private PaymentInfoResultModel _paymentInfoResultModel;
        /// <summary>
        /// paymentInfo may be null; LoadPayment then publishes nothing and only runs its closing
        /// steps.
        /// </summary>
        public PaymentInfoResultViewModel(PaymentInfoResultModel paymentInfo)
        {
            _paymentInfoResultModel = paymentInfo;
            SelectCommand = new RelayCommand(SelectCommandExecute);
            _multimediaDb = DependencyManager.Resolve<IDBMultimediaManager>();
            _verificationProcess = DependencyManager.Resolve<Interfaces.IVerificationProcess>();
        }

        private bool _paymentFound;
        public bool PaymentFound
        {
            get
            {
                return _paymentFound;
            }
            private set
            {
                _paymentFound = value;
                NotifyPropertyChanged("PaymentFound");
            }
        }
        private List<Payment> _payments;
        public List<Payment> Payments
        {
            get
            {
                return _payments;
            }
            // Assigned from the background thread in LoadPayment, so the change notification is
            // raised from that thread.
            private set
            {
                _payments = value;
                NotifyPropertyChanged("Payments");
            }
        }

        private ICollection<VerificationMethodModel> _verificationMethods;
        public ICollection<VerificationMethodModel> VerificationMethods
        {
            get
            {
                return _verificationMethods;
            }
            set
            {
                _verificationMethods = value;
                NotifyPropertyChanged("VerificationMethods");
            }
        }

        public RelayCommand SelectCommand { get; }

        /// <summary>
        /// Returns at once; the data arrives later from the background load.
        /// </summary>
        public void Initialize()
        {
            LoadPayment();
        }

        private void LoadVerificationMethods()
        {
            // Methods come from the shared verification info, not from the result model.
            var vmethods = ClientServiceContext.VerificationInfo.VerificationMethods;

            // Counts methods whose multimedia id has no local record. Example: three methods, one
            // pointing to a missing item, gives a count of 1 and starts a download. The download
            // is not awaited, so that method still gets null multimedia below.
            if (vmethods.Count(x => x.MultimediaId != null && _multimediaDb.GetMultimedia((int)x.MultimediaId) == null) > 0)
            {
                Run.OnBackgroundThread(() =>
                {
                    ModuleContext.RemoteController.DownloadVerificationMultimedia();
                }, 2, System.Threading.ThreadPriority.Normal);
            }

            // Each method is copied into a new model, with its multimedia looked up again in the
            // local database.
            VerificationMethods = vmethods.Select(vm => new VerificationMethodModel()
            {
                TextHeader = vm.TextHeader,
                VerificationTypeId = vm.VerificationTypeId,
                Multimedia = vm.MultimediaId == null ? null : _multimediaDb.GetMultimedia((int)vm.MultimediaId),
                VerificationMethodName = vm.VerificationMethodName,
                VerificationDocumentTypesHeaderPopup = vm.VerificationDocumentTypesHeaderPopup,
                AvaliableVerificationDocumentTypes = vm.AvaliableVerificationDocumentTypes
            })
                .ToList();
        }

        private void LoadPayment()
        {
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    if (_paymentInfoResultModel != null)
                    {
                        Payments = _paymentInfoResultModel.Payments;

                        // The order matters here: first the allowed check, then the limits are
                        // set, and only then are the methods loaded; when verification is absent
                        // or refused, no methods are published.
                        if (_paymentInfoResultModel.Verification != null &&
                            _verificationProcess.HandleIsVerificationAllowed(_paymentInfoResultModel.Verification))
                        {
                            _verificationProcess.HandleSetVerificationLimits(_paymentInfoResultModel.Verification);
                            LoadVerificationMethods();
                        }
                        // Loaded data can change whether bound commands may run, so their
                        // CanExecute is queried again.
                        UpdateButtonsState();
                    }
                }
                catch (StatusCodeException scex)
                {
                    Logger.Error(scex.Message);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
                finally
                {
                    // Runs after success, a status-code error or any other exception, so the
                    // dialog is always closed.
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    Helpers.UIDispatcher.CloseDialogWindow();
                }
            }, 2, System.Threading.ThreadPriority.Normal);
        }

        private void UpdateButtonsState()
        {
            // Requery runs on the UI thread because loading happens on a background thread.
            Run.OnUiThread(this, () => CommandManager.InvalidateRequerySuggested(), DispatcherPriority.Normal);
        }


        private void SelectCommandExecute(object obj)
        {
            // The command parameter must be a VerificationMethodModel, or the cast throws.
            var verMethod = (VerificationMethodModel)obj;

            // A type id of 0 counts as no method chosen: the prompt stays for 30 and nothing is
            // loaded.
            if (verMethod.VerificationTypeId == 0)
            {
                Helpers.UIDispatcher.ShowTextMessageBox((int)Interfaces.DB.Enums.Terminal1LangMessage.SelectVerificationMethod, 30);
                return;
            }

            // A method without a header text is logged under the translated Unspecified message.
            Logger.Info($"Обрано метод верифікації: '{ModuleContext.LanguageContext.Translate(verMethod?.TextHeader ?? (int)(Interfaces.DB.Enums.Terminal1LangMessage.Unspecified))}'.");

            // A method that needs a document-type choice goes to that page first; only otherwise
            // is the verification page loaded directly.
            if (VerificationHelper.LoadSelectDocTypeVerificationPage(verMethod))
                return;

            VerificationHelper.LoadVerificationPageOrDefault(verMethod);

        }
    }
}
