using System;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;

namespace Interfaces.RequisitesValidation
{
    /// <summary>
    /// Local checks go through Validate and ValidateAndSetOverrideParams. BeginValidate and
    /// ValidationThreadProcess take a ValidationParam instead, and BeginValidate allows it to be
    /// null.
    /// </summary>
    public interface IRequisitesValidator
    {
        #region Events

        event EventHandler ValidationStarted;
        event EventHandler<ValidationEventArgs> ValidationCompleted;
        event EventHandler<ValidationEventArgs> ValidationFailed;
        event EventHandler<ValidationEventArgs> AdvertisementValidation;
        event EventHandler<RequisiteValidationArgs> ValidationChanged;
        event EventHandler<RequisiteValidationArgs> ValidationFinished;

        #endregion

        #region Properties

        ValidationParam CurrentValidationData { get; }
        bool ValidationInProgress { get; }
        bool NeedOnlineValidation { get; }

        /// <summary>
        /// Sets whether or not the last validation attempt was successful.
        /// </summary>
        bool IsLastServiceValid { set; }

        #endregion

        #region Methods

        void Abort();

        void ValidationThreadProcess(ValidationParam validationParam);

        /// <summary>
        /// validationParam may be omitted, in which case it is null.
        /// </summary>
        void BeginValidate(ValidationParam validationParam = null);

        /// <summary>
        /// serviceVariable defaults to null here and in both CloseKioskLock overloads.
        /// </summary>
        void SetNewKioskLock(IClientService serviceVariable = null);

        /// <summary>
        /// A CloseKioskLock() call with no arguments binds here, because the other overload needs a
        /// bool first.
        /// </summary>
        void CloseKioskLock(IClientService serviceVariable = null);

        /// <summary>
        /// clientService defaults to null.
        /// </summary>
        void CheckingNfcCardNumber(IClientService clientService = null);

        /// <summary>
        /// Performs a local-only validation attempt to create the validation result for the service currently being processed.
        /// </summary>
        /// <returns>The local validation attempt result.</returns>
        OutValidateArgs Validate(IClientService var);

        /// <summary>
        /// Performs a local-only validation attempt to create the validation result for the service currently being processed.
        /// </summary>
        /// <returns>The local validation attempt result.</returns>
        OutValidateArgs ValidateAndSetOverrideParams(IClientService var);

        /// <summary>
        /// Validates the services contained in the current validateion param object using a callback function to overriddenly validate each one separately.
        /// </summary>
        /// <param name="validateAction">
        /// An action taking the service currently being processed and the client's validation result
        /// to be applied to the transition between wizard pages.
        /// </param>
        /// <param name="param">The validation parameters containing the operator services for processing.</param>
        /// <returns>True if validation was successful; otherwise, false.</returns>
        bool ValidateServices(Action<IClientService, OutValidateArgs> validateAction = null, ValidationParam param = null);

        #endregion
   

    /// <summary>
    /// Returns nothing; the outcome comes back through the success or failed callback.
    /// </summary>
    void PhoneNumberVerificationRequest(Action<OutValidateArgs> success, Action<OutValidateArgs> failed,
		        ValidationParam validationParam, IClientService service = null);

        /// <summary>
        /// Returns its OutValidateArgs directly, unlike PhoneNumberVerificationRequest.
        /// </summary>
        OutValidateArgs ValidateWithCheckFinmon(IClientService clientService);

        /// <summary>
        /// Takes closePayId in addition. A call that passes only a service still binds to the first
        /// overload.
        /// </summary>
        void CloseKioskLock(bool closePayId, IClientService serviceVariable = null);
    }
}
