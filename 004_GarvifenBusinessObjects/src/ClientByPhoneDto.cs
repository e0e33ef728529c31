namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Adds a client, found by phone, to a payment (AddClientToPaymentByPhone); the kiosk sends
    /// it as it is.
    /// </summary>
    public class ClientByPhoneDto
    {
    }
}
