/*
 * Request body that carries a collection of per-service user verifications; the collection may be
 * null.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification
{
    public class UserVerificationRequest
    {
        public ICollection<UserServiceVerification> UserServiceVerifications { get; set; }
    }
}
