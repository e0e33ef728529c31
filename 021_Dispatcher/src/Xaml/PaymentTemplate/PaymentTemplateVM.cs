using System.Collections.Generic;
using Dispatcher.Controls;
using Garvifen.BusinessObjects;

namespace Dispatcher.Xaml.PaymentTemplate
{
    /// <summary>
    /// Model of the payment template page: the parameters of the confirmation template that the
    /// validation left in the "payment_template" variable (a JSON array). No template gives no rows.
    /// </summary>
    public class PaymentTemplateVM : PageVM
    {
        public List<PaymentTemplateParameter> ParameterSource { get; }

        public PaymentTemplateVM()
        {
            ParameterSource = Variables.JsonValueFor<List<PaymentTemplateParameter>>(ValidationDataKey.PaymentTemplate)
                              ?? new List<PaymentTemplateParameter>();
        }
    }
}
