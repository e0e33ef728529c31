/*
 * Password reset data: session guid, verification code, and the new password entered twice.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class ForgotPasswordData
    {
        public string SessionGuid { get; set; }
        public string VerificationCode { get; set; }
        public string NewPassword { get; set; }
        public string NewPasswordRepeat { get; set; }
    }
}
