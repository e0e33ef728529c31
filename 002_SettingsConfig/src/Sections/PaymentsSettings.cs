/*
 * Holds two payment options with defaults. Each raises PropertyChanged only when it is set to a
 * different value, and assigning the stored value does nothing.
 */
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    [System.Serializable]
    public class PaymentsSettings: INotifyPropertyChanged
    {
        #region Fields

        private bool _needToSendUndeliveredPaymentsBeforeValidation = true;
        /// <summary>
        /// PaymentSignKeySize returns 2048 until a value is assigned or deserialized. The setter
        /// has no range check, so zero or negative values are stored as given.
        /// </summary>
        private int _paymentSignKeySize = 2048;

        #endregion

        #region Properties

        public bool NeedToSendUndeliveredPaymentsBeforeValidation
        {
            get { return _needToSendUndeliveredPaymentsBeforeValidation; }
            set
            {
                if (_needToSendUndeliveredPaymentsBeforeValidation == value)
                    return;
                _needToSendUndeliveredPaymentsBeforeValidation = value;
                NotifyPropertyChanged("NeedToSendUndeliveredPaymentsBeforeValidation");
            }
        }

        public int PaymentSignKeySize
        {
            get { return _paymentSignKeySize; }
            set
            {
                if (_paymentSignKeySize == value)
                    return;
                _paymentSignKeySize = value;
                NotifyPropertyChanged("PaymentSignKeySize");
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, unlike the virtual notifier in NetworkSettings, so a subclass cannot intercept
        /// notifications. Nothing is raised when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string nameValue)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameValue));
        }
    }
}
