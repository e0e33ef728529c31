/*
 * Runs one verification step of a page-driven flow: it asks the payments service which fields to
 * fill, validates what was entered, fetches live values, and then decides what comes next. Each
 * request result is mapped to VerificationResponseData, and API errors go through HandleError,
 * which logs the error, shows a message and yields null. LoadNextPage either opens a QR dialog
 * named by the response, or re-checks verification limits and completes the verification.
 * Completion can revalidate services against override limits, apply a pay sum kept in global
 * variables, and load the payment or initial page. All steps share state through PageVM variables
 * such as verification_id, Verification.InitialPage, NeedLoadValidationPage and
 * selected_verification_doc_type_id.
 */
#region

using Garvifen.BusinessObjects;

#endregion

namespace Dispatcher.Xaml.Generic.ViewModels
{
    #region

    using AutoMapper;
    using Garvifen.BusinessObjects.KioskApi;
    using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
    using Garvifen.BusinessObjects.GenericPageProperties.Properties;
    using Garvifen.BusinessObjects.GenericPageProperties.Responses;
    using Garvifen.BusinessObjects.Validation;
    using Commands;
    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Handlers;
    using Dispatcher.Xaml.PersonalArea.Helpers;
    using Dispatcher.Xaml.MultiplyServices.ParameterModels;
    using global::Utilities.ServiceHelpers;
    using global::Utilities.ExtensionHelpers;
    using Generic.Data;
    using Helpers;
    using Interfaces.Modules;
    using Interfaces;
    using Interfaces.ClientService;
    using Interfaces.RequisitesValidation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Garvifen.TerminalServer.PaymentsService;
    using global::Utilities;
    using ConverterHelper = global::Utilities.ExtensionHelpers.ConverterHelper;
    using Garvifen.BusinessObjects.Payments;
    using Xaml.Verification.ViewModels;
    using Xaml.Verification.Popup;
    using Xaml.Verification;
    using VerificationMethodNames = Garvifen.BusinessObjects.ValidationDataKey.VerificationMethodName;
#endregion

    /// <summary>
    /// Each instance is bound to one verification id and one verification type id, both fixed in
    /// the constructor. The type id is sent only with the get-fields request and passed to the QR
    /// dialogs, while the id is sent with every request.
    /// </summary>
    internal class VerificationGenericPageViewModel : GenericPageViewModel<VerificationResponseData>
    {
        #region Fields

        /// <summary>
        /// Resolved once in the constructor and shared by the get-fields, live-fields and validate
        /// requests. The existing-payment path in StartCompleteVerification opens its own client
        /// instead.
        /// </summary>
        private readonly IPaymentsService _apiClient;

        private readonly long _verificationId;
        private readonly int _verificationTypeId;

        /// <summary>
        /// Exposed through VerificationMethodName and compared in LoadNextPage against the next
        /// page the server names. It is null when the caller passes no name.
        /// </summary>
        private string _verificationMethodName;

        #endregion Fields

        #region Public Methods and Operators

        public override string VerificationMethodName
        {
            get { return _verificationMethodName; }
        }

        public VerificationGenericPageViewModel(long verificationId, int verificationTypeId, string verificationMethodName= null)
        {
            _verificationId = verificationId;
            _verificationTypeId = verificationTypeId;
            _verificationMethodName = verificationMethodName;

            // The connection manager must already be registered with DependencyManager when the
            // view model is built.
            _apiClient = DependencyManager.Resolve<IConnectionManager>().PaymentsService;
        }

        #endregion Public Methods and Operators

        #region Methods

        protected override bool IsPageRefreshNeeded(VerificationResponseData responseData)
        {
            // A null response, such as the one HandleError returns, gives false, so a failed
            // request never triggers a refresh.
            return responseData?.RefreshPage == true;
        }

        protected override bool IsHideHeaderNeeded(VerificationResponseData responseData)
        {
            return responseData?.HideHeader == true;
        }

        protected override void LoadNextPage(VerificationResponseData validationResponse)
        {
            // The verified name is stored in both the context and the global variables before any
            // branching, so both the QR path and the completion path can read it.
            PageVM.ClientServiceContext.VerificationInfo.ClientName = validationResponse.VerifiedClientFullName;
            PageVM.ClientServiceManager.GlobalVariables.SetValue("ClientName", validationResponse.VerifiedClientFullName);
            #region diia validation pages

            // The QR branch is entered only when a next page is named and it differs from the
            // current method, except for DiiaQrInTwoStep, which may follow itself. For example,
            // current DiiaQr with next DiiaQr skips this branch and goes on to completion. Current
            // DiiaQrInTwoStep with next DiiaQrInTwoStep enters the branch again.
            if (!string.IsNullOrEmpty(validationResponse.LoadNextVerificationPage) && (VerificationMethodName != validationResponse.LoadNextVerificationPage || validationResponse.LoadNextVerificationPage == "DiiaQrInTwoStep"))
            {
                // Names outside VerificationQrPages fall through to the completion logic below. A
                // listed name with no case in the switch hits default and returns without
                // completing anything.
                if (VerificationMethodNames.VerificationQrPages.Contains(validationResponse.LoadNextVerificationPage))
                {
                    switch (validationResponse.LoadNextVerificationPage)
                    {
                        case "DiiaQr":
                            if (validationResponse.NewVerificationId.HasValue)
                            {
                                // When the server issues a new verification id, the old one is
                                // first copied to verification_id_first, and only then
                                // overwritten, so the earlier id survives. Both values are
                                // persistent.
                                PageVM.ClientServiceContext.AllVariables["verification_id_first", VariableType.Persistent] = PageVM.ClientServiceContext.AllVariables["verification_id"];
                                PageVM.ClientServiceContext.AllVariables["verification_id", VariableType.Persistent] = validationResponse.NewVerificationId;
                            }
                            // Returning right after the dialog opens leaves completion to whatever
                            // follows the QR step, not to this call.
                            UIDispatcher.ShowMessageBox(new DiiaQr(_verificationTypeId), 180, true, false, true);
                            return;
                        case "DiiaQrSign":
                            if (validationResponse.NewVerificationId.HasValue)
                            {
                                PageVM.ClientServiceContext.AllVariables["verification_id_first", VariableType.Persistent] = PageVM.ClientServiceContext.AllVariables["verification_id"];
                                PageVM.ClientServiceContext.AllVariables["verification_id", VariableType.Persistent] = validationResponse.NewVerificationId;
                            }
                            UIDispatcher.ShowMessageBox(new DiiaQrSign(_verificationTypeId), 180, true, false, true);
                            return;
                        case "DiiaQrInTwoStep":
                            if (validationResponse.NewVerificationId.HasValue)
                            {
                                PageVM.ClientServiceContext.AllVariables["verification_id_first", VariableType.Persistent] = PageVM.ClientServiceContext.AllVariables["verification_id"];
                                PageVM.ClientServiceContext.AllVariables["verification_id", VariableType.Persistent] = validationResponse.NewVerificationId;
                            }
                            // The only dialog here built with the extra true argument, which
                            // belongs to the two-step variant.
                            UIDispatcher.ShowMessageBox(new DiiaQrTwoStep(_verificationTypeId, true), 180, true, false, true);
                            return;
                        default:
                            return;
                    }
                }
            }

            #endregion diia validation pages

            // When this flag is set, limits are re-checked on a background thread and the next
            // page is chosen from the outcome. Otherwise completion starts directly in the else
            // branch.
            if (PageVM.Variables.HasVariable("NeedLoadValidationPage", true))
            {
                Run.OnBackgroundThread(() =>
                {
                    UIDispatcher.ShowWaitWindow(1512);

                    var verificationProcess = DependencyManager.Resolve<IVerificationProcess>();
                    var response = verificationProcess.GetLimits(PageVM.ClientServiceManager.ClientServices);
                    // The boolean result decides between the passed and the failed outcome. On
                    // failure, the user is sent back to the initial page and shown a message.
                    bool confirmed = verificationProcess.HandleSetVerificationLimits(response);

                    // Read before branching because the failed outcome also needs it, as the page
                    // it returns to.
                    string initialPage = PageVM.ClientServiceContext.AllVariables.ValueFor<string>("Verification.InitialPage");

                    if (confirmed)
                    {
                        verificationProcess.Passed();

                        string successPageOverride = PageVM.ClientServiceContext.AllVariables.ValueFor<string>("Verification.SuccessPageOverride");

                        //Якщо потрібна верифікація була запущена на постачальнику
                        if (PageVM.Variables.HasVariable("need_validate_after_verificaton"))
                        {
                            // The target page is built from the override and the initial page. If
                            // it is still empty, no page loads, but validation starts anyway.
                            var successPage = successPageOverride.ForceDefaultIfNullOrEmpty(initialPage);

                            //Перейти на початкову, або зазначену сторінку
                            if (!string.IsNullOrEmpty(successPage))
                                UIDispatcher.LoadPage(successPage);

                            //Запустить валідацію
                            RequisitesValidator.BeginValidate();

                            // Cleared after validation has started, so a later verification does
                            // not start requisites validation again.
                            PageVM.Variables.Remove("need_validate_after_verificaton");
                        }
                        //Якщо не потрібна верифікація була запущена на постачальнику, то перейти на зазначену сторінку, або на сторінку вибору сервісу
                        else
                        {
                            if (!string.IsNullOrEmpty(successPageOverride))
                                UIDispatcher.LoadPage(successPageOverride);
                            else
                                UIDispatcher.LoadValidationPage(true, true);
                        }
                    }
                    else
                    {
                        UIDispatcher.LoadPage(initialPage);
                        UIDispatcher.ShowTextMessageBox(2191, 30, true);
                    }

                    // These removals run on both outcomes, so the next LoadNextPage takes the
                    // direct completion path unless the flag is set again.
                    PageVM.Variables.Remove("NeedLoadValidationPage");
                    PageVM.Variables.Remove("Verification.InitialPage");
                }, priority: ThreadPriority.Normal);
            }
            else
            {
                UIDispatcher.ShowWaitWindow(1512);
                // Unlike the flagged path, this runs on the calling thread after the wait window
                // is shown.
                StartCompleteVerification();
            }
        }



        protected override void PrepareInputsData(VerificationResponseData responseData)
        {
        #region diia QR
            // Only a response with exactly one property, which is a QrProperty whose IsTwoStepQr
            // is true, switches a DiiaQrTwoStepViewModel into its sign step. Every other
            // combination changes nothing. Comparing against true also treats a null flag as
            // false.
            if (responseData.Properties.Count() == 1)
            {
                if (responseData.Properties.Single() is QrProperty property)
                {
                    if (property.IsTwoStepQr == true)
                    {
                        if (this is DiiaQrTwoStepViewModel viewModel)
                        {
                            viewModel.IsSignStep = true;
                        }
                    }
                }
            }
        #endregion diia QR
        }

        protected override VerificationResponseData SendGetFieldsRequest()
        {
            // The request carries the selected document type, if one is stored, through
            // GetVerificationFields.
            var response = _apiClient.GetFieldsToFill(_verificationId, _verificationTypeId, GetVerificationFields());

            // On error, the caller receives null from HandleError instead of a mapped object.
            return response.Error
                ? HandleError<VerificationResponseData>(response)
                : Mapper.Map<KioskApiResult<VerificationFieldsToFillResponse>, VerificationResponseData>(response);
        }

        protected override RetrieveLiveValuesResponse SendGetLiveFieldsRequest(ICollection<Property> properties, string key, string filter)
        {
            var response = _apiClient.VerificationLiveFields(_verificationId, properties, key, filter);

            if (response.Error)
                HandleError<RetrieveLiveValuesResponse>(response);

            return Mapper.Map<KioskApiResult<VerificationLiveFieldsResponse>, RetrieveLiveValuesResponse>(response);
        }

        protected override VerificationResponseData ValidateFields(IEnumerable<Property> properties)
        {
            var response = _apiClient.VerificationValidateFields(_verificationId, properties, GetVerificationFields());

            return response.Error
                ? HandleError<VerificationResponseData>(response)
                : Mapper.Map<KioskApiResult<VerificationValidateFieldsResponse>, VerificationResponseData>(response);
        }

        /// <summary>
        /// Logs both the error message and the raw response, then shows one of two message boxes
        /// depending on the status code. It also clears the stored document type and returns
        /// default(T), which is null because T is constrained to a class.
        /// </summary>
        private static T HandleError<T>(KioskApiResult response) where T: class
        {
            PageVM.Logger.Error(response.ErrorInfo.Message);
            PageVM.Logger.Error(response.ErrorInfo.RawResponse);

            var actionStatusCodes = new[]
                {
                    ApiStatusCode.GENERAL_INVALID_PARAMETERS_VALUE
                    , ApiStatusCode.VERIFICATION_NOT_SUCCESSFUL
                };

            // Invalid parameter values and unsuccessful verification use the info message box.
            // Every other status code uses the text message box. Both boxes draw their text from
            // the same error message uid.
            if (actionStatusCodes.Contains(response.ErrorInfo.StatusCode))
            {
                UIDispatcher.ShowInfoMessageBox(
                                                KioskApiErrorHandler.GetApiErrorMessageUid(response.ErrorInfo)
                                                , 30
                                                , true
                                                , false
                                               );
                }
                else
                {
                UIDispatcher.ShowTextMessageBox(
                                                KioskApiErrorHandler.GetApiErrorMessageUid(response.ErrorInfo)
                                                , 30
                                                , true
                                                   );
            }
            // Removing the selection means the next GetVerificationFields call sends no document
            // type.
            PageVM.Variables.Remove("selected_verification_doc_type_id");

            return default(T);
        }

        #region Private Methods

        private static void StartCompleteVerification()
        {
            var verificationProcess = DependencyManager.Resolve<IVerificationProcess>();

            // For an existing payment, the payment is fetched on a background thread and its
            // summary page is shown. For a new payment, limits are checked inside a loading window
            // and the verification is completed.
            if (verificationProcess.VerificationForAnExistingPayment)
            {
                UIDispatcher.ShowValidationWindow();

                Run.OnBackgroundThread(() =>
                {
                    string paymentId = PageVM.Variables.ValueFor<string>("paymentID");
                    try
                    {
                        using (var client = ModuleContext.ConnectionManager.PaymentsService)
                        {
                            var response = client.GetPaymentsZip(paymentId);
                            if (response.Payments.Any())
                            {
                                // A null or true IsDuplicateReceipt gives a duplicate check, and
                                // only an explicit false gives the original. Only the first
                                // payment is inspected.
                                var checkType = response.Payments.First().IsDuplicateReceipt != false ? CheckType.Duplicate : CheckType.Original;
                                var parameterModel = new PrintPaymentsModel
                                {
                                    Payments = response.Payments,
                                    CheckType = checkType,
                                    IsPaymentInfo = true
                                };
                                UIDispatcher.LoadPage<PrintPaymentsModel>("MultiplyServices/PaymentSummary", parameterModel);
                                // This return skips the info box below, so the box appears only
                                // when no payments come back or the fetch throws.
                                return;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        PageVM.Logger.Error(exc.Message, exc);
                    }

                    UIDispatcher.ShowInfoMessageBox(2449, 10, defaultStatus: true);

                }, priority: ThreadPriority.Normal);
            }
            else
            {
                PageVM.WrapToLoadingWindow(
                                           () => verificationProcess.GetLimits(PageVM.ClientServiceManager.ClientServices),
                                           response =>
                                               {
                                                   if (verificationProcess.HandleSetVerificationLimits(response))
                                                   {
                                                       // This must be set before CompleteVerification,
                                                       // because RevalidateServicesWithGatewayPayMax reads
                                                       // it. A null response or null data gives false.
                                                       verificationProcess.DontValidateAfterComplete = response?.Data?.DontValidateAfterComplete ?? false;
                                                       verificationProcess.Passed();
                                                       CompleteVerification(verificationProcess);
                                                   }
                                                   else
                                                   {
                                                       // Even when the limits are not confirmed, completion
                                                       // still runs and loads the next page before the
                                                       // message is shown.
                                                       CompleteVerification(verificationProcess);
                                                       UIDispatcher.ShowTextMessageBox(2191, 30, true);
                                                   }
                                               });
            }
        }

        private static void CompleteVerification(IVerificationProcess verificationProcess)
        {
            // Existing-payment verifications are handled in StartCompleteVerification, so nothing
            // is done for them here.
            if (verificationProcess.VerificationForAnExistingPayment)
                return;

            // Revalidation runs first so that the updated PayMin and PayMax are in place when
            // SetPaySum checks the stored sum against them.
            RevalidateServicesWithGatewayPayMax(verificationProcess);

            decimal? paySum;

            // This is true only when a pay sum was stored but could not be applied. The sum is
            // still passed to the limit message below.
            bool paySumSetError = !SetPaySum(out paySum);

            // Any service with a non-zero PayId, or a paused payment, sends the user to the
            // payment receive page instead of the initial page.
            if (PageVM.ClientServiceManager.ClientServices.Any(r => r.PayId != 0) ||
                PageVM.ClientServiceContext.IsPaymentPaused)
            {
                UIDispatcher.LoadPaymentReceivePage();
            }
            else
            {
                // An after-load action exists only when verification_required_used is "1". It is
                // the stored AfterVerifictionValidateAction if present, and otherwise an action
                // that opens the validation window and starts validation.
                Action actionAfterLoadForNewPayment = Context.ModuleContext.ClientServiceContext.AllVariables.ValueFor<string>("verification_required_used") == "1"
                                                      ? PageVM.ClientServiceManager.GlobalVariables.ValueFor<Action>("AfterVerifictionValidateAction") ??
                                                        new Action(() =>
                                                        {
                                                            UIDispatcher.ShowValidationWindow();
                                                            Context.ModuleContext.RequisitesValidator.BeginValidate();
                                                        })
                                                      : null;

                // The last argument is true exactly when no after-load action was built.
                UIDispatcher.LoadPage(PageVM.ClientServiceContext.AllVariables.ValueFor<string>("Verification.InitialPage"),
                                      false,
                                      true,
                                      true,
                                      null,
                                      actionAfterLoadForNewPayment,
                                      actionAfterLoadForNewPayment == null);
            }

            if (paySumSetError)
            {
                // This is shown after the page load, so it appears over whichever page was just
                // loaded.
                UIDispatcher.ShowMessageBoxLimitExceededMessageBox(paySum, 10, true, true);
            }
        }

        /// <summary>
        /// Установка суммы платежа с кода
        /// </summary>
        /// <param name="paySum"></param>
        private static bool SetPaySum(out decimal? paySum)
        {
            // Returns true when no sum is stored or the stored sum was applied, and false only
            // when a stored sum is rejected. On success, both variables are removed so the sum is
            // applied once.
            var globalVariableList = PageVM.ClientServiceManager.GlobalVariables;
            var clientService = PageVM.ClientServiceManager.CurrentItem;

            if (globalVariableList.TryGetValue<decimal>("PaySumToSetAfterVerification", out paySum))
            {
                bool calcLimites;
                if (clientService.CanSetUserMoneyInput(paySum, out calcLimites))
                {
                    PageVM.Logger.Info(string.Format("Встановлюємо суму оплати з коду paySum:{0:C2}₴.", paySum));
                    clientService.SetPaySum(paySum);
                    globalVariableList.RemoveVariable("PaySumToSetAfterVerification");
                    globalVariableList.RemoveVariable("verification_required");
                }
                else
                {
                    PageVM.Logger.Info(string.Format(
                                               "Неможливо втановити суму оплати сервісу. paySum:{0:C2}₴, servMin:{1:C2}₴, servMax:{2:C2}₴.",
                                               paySum,
                                               clientService.PayMin,
                                               clientService.PayMax));
                    return false;
                }
            }
            return true;
        }

        private static void RevalidateServicesWithGatewayPayMax(IVerificationProcess verificationProcess)
        {
            // When DontValidateAfterComplete is false, every service is revalidated. Otherwise,
            // only services that have gateway_pay_max_override, are not HasVerifiedValidation, and
            // lack dont_revalidate_on_verification are revalidated.
            var servicesToRevalidate = PageVM.ClientServiceManager.ClientServices
                                             .Where(s =>
                                             {
                                                 //Для необхідних сервісів, коли потрібна лише перевірка із фінальним платежем, пропускаємо переоцінку сервісів.
                                                 //Переоцінюємо лише сервіси, які не проходили валідацію для фінализації платежу
                                                 if (!verificationProcess.DontValidateAfterComplete)
                                                     return true;

                                                 // The flag needs the gateway_pay_max_override
                                                 // variable to be present and HasVerifiedValidation
                                                 // to be false.
                                                 var isVerifiedAndGatewayPayMaxSet = s.Variables.FirstOrDefault(v => v.Name == "gateway_pay_max_override") != null && !s.HasVerifiedValidation;

                                                 //Якщо є змінна "dont_revalidate_on_verification", то переоцінки сервіса не буде
                                                 if (isVerifiedAndGatewayPayMaxSet)
                                                     return s.Variables.All(v => v.Name != "dont_revalidate_on_verification");
                                                 return false;
                                             })
                                             .ToList();
            // With nothing to revalidate, no validation window is opened, so there is nothing to
            // close afterwards.
            if (!servicesToRevalidate.Any())
                return;

            UIDispatcher.ShowValidationWindow();

            var validator = DependencyManager.Resolve<IRequisitesValidator>();

            foreach (var s in servicesToRevalidate)
            {
                // Validation runs before the override variables are read, so the limits come from
                // what this validation leaves in them.
                validator.Validate(s);

                // PayMin comes from pay_min_override. PayMax comes from pay_max_override, else
                // gateway_pay_max_override, else client_pay_max_balance. For example, a service
                // with only client_pay_max_balance set to 500 gets a PayMax of 500.
                var servPayMin = s.Variables.FirstOrDefault(v => v.Name == "pay_min_override");
                var servPayMax = s.Variables.FirstOrDefault(v => v.Name == "pay_max_override") ??
                                 s.Variables.FirstOrDefault(v => v.Name == "gateway_pay_max_override");
                var clientPayMax = s.Variables.FirstOrDefault(v => v.Name == "client_pay_max_balance");

                var servPayMax2 = servPayMax ?? clientPayMax;

                // Only a present variable that has a value changes a limit. Otherwise the service
                // keeps its current PayMin or PayMax.
                if (servPayMin != null && servPayMin.HasValue)
                    s.Service.Service.PayMin = ConverterHelper.ToNullableDecimal(servPayMin);

                if (servPayMax2 != null && servPayMax2.HasValue)
                    s.Service.Service.PayMax = ConverterHelper.ToNullableDecimal(servPayMax2);
            }

            // Waits for validation before closing the dialog opened by ShowValidationWindow above.
            ModuleContext.ClientServiceManager.WaitValidationAd();
            UIDispatcher.CloseDialogWindow();
        }

        #endregion Private Methods

        /// <summary>
        /// Builds the extra request data. The document type is set only when
        /// selected_verification_doc_type_id is stored and can be read as an int, and otherwise
        /// stays unset.
        /// </summary>
        private VerificationFields GetVerificationFields()
        {
            var response = new VerificationFields();

            if (PageVM.Variables.TryGetValue("selected_verification_doc_type_id", out int selectedVerificationDocTypeId))
                response.SelectedVerificationDocTypeId = selectedVerificationDocTypeId;

            return response;
        }

        #endregion Methods
    }



}
