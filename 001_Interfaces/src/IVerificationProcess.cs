using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Interfaces.ClientService;

namespace Interfaces
{
    /// <summary>
    /// Verification of the client before paying: the limits the server allows for the services
    /// and whether verification is allowed at all.
    /// </summary>
    public interface IVerificationProcess
    {
        /// <summary>
        /// The verification is for a payment already made (the services are in their default
        /// state).
        /// </summary>
        bool VerificationForAnExistingPayment { get; }

        bool DontValidateAfterComplete { get; set; }

        KioskApiResult<VerificationCheckDataResult> GetLimits(IEnumerable<IClientService> clientServices);

        bool HandleIsVerificationAllowed(KioskApiResult<VerificationCheckDataResult> response);

        bool HandleIsVerificationAllowed(VerificationCheckDataResult verification);

        bool HandleSetVerificationLimits(KioskApiResult<VerificationCheckDataResult> response);

        bool HandleSetVerificationLimits(VerificationCheckDataResult verification);

        void Passed();
    }
}
