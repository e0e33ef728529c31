/*
 * Client personal-area API: login, registration and password recovery, profile editing, payment
 * history, payment status and payment templates. Every call returns a KioskApiResult. Calls that
 * bring back data use the generic form typed to their response contract, and the rest use the
 * plain form.
 */
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;

namespace Interfaces.Network.Clients
{
    public interface IPersonalAreaService
    {
        KioskApiResult Login(LoginRequest loginRequestModel);
        KioskApiResult Register(PhoneNumberRequest request);
        KioskApiResult ForgotPassword(PhoneNumberRequest request);

        /// <summary>
        /// Takes no argument, so the implementation decides which client is returned, not the
        /// caller.
        /// </summary>
        KioskApiResult<ClientResponse> GetClient();

        KioskApiResult RegisterFinish(RegisterFinishRequest registerFinishRequest);
        KioskApiResult ForgotPasswordFinish(ForgotPasswordFinishRequest forgotPasswordFinishRequest);

        KioskApiResult EditClient(EditClientRequest clientDataRequest);
        KioskApiResult ChangePassword(ChangePasswordRequest changePasswordRequest);

        KioskApiResult<PaidPaymentsResponse> GetPayments();

        KioskApiResult<PaidKoshikPaymentsResponse> GetKoshikPaidPayments();
        KioskApiResult<KoshikCodesResponse> GetKoshikPaymentCodes();

        /// <summary>
        /// PaymentStatus and SavePaymentAsTemplate share PaymentIdRequest, while the template
        /// lookup and deletion below share PaymentTemplateIdRequest instead.
        /// </summary>
        KioskApiResult<PaymentStatusResponse> PaymentStatus(PaymentIdRequest request);
        KioskApiResult SavePaymentAsTemplate(PaymentIdRequest request);

        KioskApiResult<GetPaymentTemplateResponse> GetPaymentTemplate(PaymentTemplateIdRequest request);
        KioskApiResult<GetAllPaymentTemplatesResponse> GetPaymentsTemplatesAll(bool multiple);
        KioskApiResult CreatePaymentTemplate(CreatePaymentTemplateRequest templatesRequest);
        KioskApiResult UpdatePaymentTemplate(UpdatePaymentTemplateRequest updateTemplateRequest);
        KioskApiResult DeletePaymentTemplate(PaymentTemplateIdRequest request);
    }
}
