/*
 * Password change data bound to a session guid, with the old and new password.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class ChangePasswordData
    {
        public string SessionGuid { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
