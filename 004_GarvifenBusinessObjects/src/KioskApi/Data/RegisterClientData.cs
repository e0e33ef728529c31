/*
 * Registration data for a session: password, name, email, an optional consent flag and date, and a
 * verification code.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    using System;

    public class RegisterClientData
    {
        public string SessionGuid { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool? PersonalDataProcessingAgree { get; set; }
        public DateTime? PersonalDataProcessingAgreeDate { get; set; }
        public string VerificationCode { get; set; }
    }
}
