/*
 * Request body that carries a single phone number.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client
{
    public class PhoneNumberRequest
    {
        public string PhoneNumber { get; set; }
    }
}
