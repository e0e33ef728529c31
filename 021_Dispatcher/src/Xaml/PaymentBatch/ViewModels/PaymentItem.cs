/*
 * Wraps one client service for the payment batch list and re-raises any of its property changes as
 * a change of ClientService, so bindings on the item, such as the aggregate converter, recompute.
 * It also carries a validation flag that notifies only on real changes.
 */
using System;
using System.ComponentModel;
using ClientServices.Annotations;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.PaymentBatch.ViewModels
{
    public class PaymentItem : INotifyPropertyChanged, IDisposable
    {
        #region Поля

        private IClientService _clientService;
        private bool _isValidated;

        #endregion

        #region Свойства

        public bool IsValidated
        {
            get { return _isValidated; }
            set
            {
                if (value == _isValidated)
                {
                    return;
                }
                _isValidated = value;
                NotifyPropertyChanged("IsValidated");
            }
        }

        public IClientService ClientService
        {
            get { return _clientService; }
            set
            {
                // Detaching from the old service first keeps the item subscribed to at most one
                // service; assigning the same service detaches and reattaches it.
                if (_clientService != null)
                {
                    _clientService.PropertyChanged -= ClientServiceChanged;
                }

                _clientService = value;

                if (_clientService != null)
                {
                    _clientService.PropertyChanged += ClientServiceChanged;
                }
            }
        }

        private void ClientServiceChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("ClientService");
        }

        #endregion

        #region Методы

        /// <summary>
        /// The subscription lets the service's event keep this item reachable, so Dispose should be
        /// called when the item leaves the list.
        /// </summary>
        public void Dispose()
        {
            if (_clientService != null)
            {
                _clientService.PropertyChanged -= ClientServiceChanged;
            }
        }

        #endregion

        #region Реализация интерфейса INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected internal virtual void NotifyPropertyChanged(string propertyName)
        {
            // Does nothing when no one listens.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
