/*
 * Extends the Diia QR view model with a second, signing step and the client's name for display.
 * Changing IsSignStep asks the timer factory passed to the base constructor for the timer of that
 * step. Changing it also raises a change notification.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Primitive;
using Dispatcher.Xaml.Verification.ViewModels;
using Interfaces.DB;
using Garvifen.BusinessObjects;
using System;
using System.Collections.Concurrent;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Verification.ViewModels
{
    class DiiaQrTwoStepViewModel : DiiaQrViewModel
    {
        private bool _isSignStep = false;
        private string _clientFullName;

        public DiiaQrTwoStepViewModel(long verificationId, int verificationTypeId, TimerControl timer, string verificationMethodName, bool isSignStep = false, Func<bool, TimerControl> getTimer = null)
            : base(verificationId, verificationTypeId, timer, verificationMethodName, getTimer)
        {
            // Assigned to the field directly, so the initial value neither swaps the timer nor
            // raises a notification.
            _isSignStep = isSignStep;

            // The verification info's client name wins; the global ClientName variable is used
            // only when that is null. An empty result leaves ClientFullName null.
            var clientName = ClientServiceContext.VerificationInfo.ClientName ?? ClientServiceManager.GlobalVariables.ValueFor<string>("ClientName");

            if (!string.IsNullOrEmpty(clientName))
            {
                ClientFullName = clientName;
            }
        }

        public bool IsSignStep
        {
            get => _isSignStep;
            set
            {
                if (_isSignStep == value)
                {
                    return;
                }

                _isSignStep = value;
                
                // The timer is swapped before the notification, so listeners reacting to
                // IsSignStep already see the new timer.
                UpdateTimerControl(_isSignStep);
                NotifyPropertyChanged(nameof(IsSignStep));
            }
        }

        public string ClientFullName
        {
            get => _clientFullName;
            set
            {
                if (_clientFullName == value)
                {
                    return;
                }

                _clientFullName = value;
                NotifyPropertyChanged(nameof(ClientFullName));
            }
        }

    }
}
