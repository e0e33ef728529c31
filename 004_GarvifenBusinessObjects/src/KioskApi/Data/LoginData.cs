/*
 * Login credentials: a phone number and a password.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class LoginData
    {
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
    }
}
