/*
 * Result of a verification check: the verification id, whether verification is allowed, the
 * maximum total payment, whether to skip validation after completion, an error message, and
 * collections of verified services, verification methods and limit groups by category.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification
{
    public class VerificationCheckDataResult : BaseApiResponse
    {
        public long VerificationId { get; set; }
        public bool VerificationAllowed { get; set; }
        public decimal TotalPayMax { get; set; }
        public bool DontValidateAfterComplete { get; set; }
        public string ErrorMessage { get; set; }
        public ICollection<VerifiedUserService> VerifiedServices { get; set; }
        public ICollection<VerificationMethod> VerificationMethods { get; set; }
        public ICollection<VerificationLimitGroup> CategoriesLimits { get; set; }
    }
}
