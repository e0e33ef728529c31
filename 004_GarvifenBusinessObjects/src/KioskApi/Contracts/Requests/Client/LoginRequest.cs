/*
 * Login request body: a phone number and its password.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client
{
    public class LoginRequest
    {
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
    }
}
