namespace Dispatcher.Xaml.PaymentTemplate
{
    /// <summary>One parameter of the payment confirmation template: the name of the requisite to show.</summary>
    public class PaymentTemplateParameter
    {
        public string ParamName { get; set; }
    }
}
