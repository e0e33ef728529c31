/*
 * Drives the kiosk page where the client enters a phone number and accepts the processing
 * agreement before going on. The constructor sets the phone input's mask and codes from the
 * current service's "Phone" settings. OnInitialized closes the kiosk lock before the base
 * initialization runs. NextCommand is enabled only when the number is complete and the agreement
 * is accepted. When run, it opens the account entry page or starts requisites validation,
 * depending on the NeedAccountEnter service setting.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Context;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Mobile
{
    /// <summary>
    /// Логика взаимодействия для MobileEnter.xaml
    /// </summary>
    public partial class MobileEnter : Page
    {
        public MobileEnter()
        {
            InitializeComponent();
            // The phone input takes the service's "Phone" settings: without a Mask it is never complete.
            Phone.Mask = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Mask");
            Phone.Codes = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Codes");
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Runs before base.OnInitialized, so the kiosk lock is already closed when the page's
            // own initialization handlers run.
            RequisitesValidator.CloseKioskLock();
            base.OnInitialized(e);
        }

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get
            {
                // The command is built on first access and cached, so every later get returns the
                // same instance.
                return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));
            }
        }

        private bool CanExecuteNext(object o)
        {
            // RelayCommand calls this to decide whether NextCommand can run, so both the phone
            // input and the agreement control must be satisfied.
            return Phone.IsComplete && ProcessingAgreement.IsAgreed;
        }

        private void ExecuteNext(object o)
        {
            // NeedAccountEnter defaults to false when it is absent, so without the setting the
            // page goes straight to validation.
            if (ModuleContext.ServiceDictionary.GetValue<bool>("NeedAccountEnter", false))
            {
                UIDispatcher.LoadAccountEnterPage();
            }
            else
            {
                RequisitesValidator.BeginValidate();
            }
        }
    }
}
