/*
 * Bindable list item that pairs a payment method with a priority and an enabled flag.
 */
using System.ComponentModel;
using System.Windows;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels.PaymentMethod
{
    using Garvifen.BusinessObjects.Payments;

    public class PaymentMethodItem : INotifyPropertyChanged
    {
        private PaymentMethod _method;
        public PaymentMethod Method
        {
            get => _method;
            set
            {
                // Only Method raises PropertyChanged, and only on a real change. Priority and
                // IsEnabled are plain properties, so later changes to them send no notification to
                // the UI.
                if (_method != value)
                {
                    _method = value;
                    OnPropertyChanged(nameof(Method));
                }
            }
        }

        public int Priority { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
