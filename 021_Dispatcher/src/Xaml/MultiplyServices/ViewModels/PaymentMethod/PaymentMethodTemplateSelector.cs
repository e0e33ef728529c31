/*
 * Picks the data template for a PaymentMethodItem according to its Method; the templates
 * themselves are supplied through the seven template properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels.PaymentMethod
{
    using Garvifen.BusinessObjects.Payments;

    public class PaymentMethodTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CashTemplate { get; set; }
        public DataTemplate PosTemplate { get; set; }
        public DataTemplate WelvitoTemplate { get; set; }
        public DataTemplate City24QrTemplate { get; set; }
        public DataTemplate ZalletiaTemplate { get; set; }
        public DataTemplate MonoQrAcquiringTemplate { get; set; }
        public DataTemplate QrNbuTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item, an object that is not a PaymentMethodItem, or a method without a case
            // falls through to the base selector. A template property that was never set returns
            // null for its method.
            switch ((item as PaymentMethodItem)?.Method)
            {
                case PaymentMethod.Cash:
                    return CashTemplate;
                case PaymentMethod.Pos:
                    return PosTemplate;
                case PaymentMethod.City24Qr:
                    return City24QrTemplate;
                case PaymentMethod.Zalletia:
                    return ZalletiaTemplate;
                case PaymentMethod.MonoQrAcquiring:
                    return MonoQrAcquiringTemplate;
                // WelvitoQrNew is the method that uses WelvitoTemplate.
                case PaymentMethod.WelvitoQrNew:
                    return WelvitoTemplate;
                case PaymentMethod.Qr2Nbu:
                    return QrNbuTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
