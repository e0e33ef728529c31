/*
 * Result of opening a client session: session guid, client and verification ids, full name,
 * whether verification is required and by which methods, and settings keyed by name.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    public class SessionResponse : BaseApiResponse
    {
        public string SessionGuid { get; set; }
        public long ClientId { get; set; }
        public long VerificationId { get; set; }
        public ICollection<VerificationMethod> VerificationMethods { get; set; }
        public string FullName { get; set; }
        public bool VerificationRequired { get; set; }
        public Dictionary<string, object> Settings { get; set; }
    }
}
