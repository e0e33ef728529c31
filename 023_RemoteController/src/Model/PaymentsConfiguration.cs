namespace RemoteController.Model
{
    /// <summary>PaymentsSettings as the server sends them; a null value keeps the local one.</summary>
    public class PaymentsConfiguration
    {
        public bool? NeedToSendUndeliveredPaymentsBeforeValidation { get; set; }
        public int? PaymentSignKeySize { get; set; }
    }
}
