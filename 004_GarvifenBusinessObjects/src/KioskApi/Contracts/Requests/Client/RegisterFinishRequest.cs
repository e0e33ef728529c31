/*
 * Completes a registration: name, email, a nullable consent flag and date, plus a verification
 * code.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client
{
    public class RegisterFinishRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public bool? PersonalDataProcessingAgree { get; set; }
        public DateTime? PersonalDataProcessingAgreeDate { get; set; }
        public string VerificationCode { get; set; }
    }
}
