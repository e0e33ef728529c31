/*
 * Backs the personal-area main page, showing the client's name and email and offering commands to
 * open other personal-area pages or log out. The constructor resets IsAddTemplate on the client
 * service context and wires the commands. The two template commands pass their cache to
 * WrapToLoadingWindow, while most others load their page directly. Initialize fills the profile
 * fields from ClientCache by session token, then hands the session's queued login tasks to a
 * thread-pool thread.
 */
using System;
using System.Threading;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class MainPageViewModel: PersonalAreaBaseViewModel, IInitializableModel
    {
        private string _name;
        private string _email;

        public MainPageViewModel()
        {
            // Reset on each construction, before any command can run.
            PageVM.ClientServiceContext.IsAddTemplate = false;
            this.OpenPaymentTemplatesPageCommand = new RelayCommand(this.OpenPaymentTemplatesPageCommandExecute);
            this.OpenMultiPaymentTemplatesPageCommand = new RelayCommand(this.OpenMultiPaymentTemplatesPageCommandExecute);
            this.OpenKoshikCodesPageCommand = new RelayCommand(o => UIDispatcher.LoadPage(PersonalAreaPages.KoshikSelectPage));
            this.OpenCreditCardPageCommand = new RelayCommand(o => {});
            this.ExitCommand = new RelayCommand(this.ExitCommandExecute);
            this.OpenEditProfilePageCommand = new RelayCommand(o => UIDispatcher.LoadPage(PersonalAreaPages.EditProfilePage));
            this.OpenPaymentHistoryPageCommand = new RelayCommand(o => UIDispatcher.LoadPage(PersonalAreaPages.PaymentHistorySelectPage));
            this.OpenCreatePaymentPageCommand = new RelayCommand(o => UIDispatcher.LoadPage(PersonalAreaPages.CreatePaymentPage));
        }

        #region Implementation of IInitializableModel

        public void Initialize()
        {
            var data = ClientCache.GetValue(PersonalAreaSession.Token);
            // A null cache entry leaves Name and Email null instead of throwing.
            this.Name = data?.Name;
            this.Email = data?.Email;

            // Queued to the thread pool, so Initialize returns without waiting for the tasks, and
            // they run off the UI thread.
            ThreadPool.QueueUserWorkItem(this.ExecuteOnLoginTasks);
        }

        #endregion
        
        private void ExecuteOnLoginTasks(object param)
        {
            // Each task runs in its own try block, so one that throws is logged and the rest still
            // run.
            PersonalAreaSession.GetOnLoginTasks().Foreach(task =>
            {
                try
                {
                    task();
                }
                catch (Exception ex)
                {
                    PageVM.Logger.Error(ex.Message, ex);
                }
            });
            // The list is cleared only after every task has been attempted.
            PersonalAreaSession.ClearLoginTasks();
        }

        /// <summary>
        /// PaymentMultipleTemplateCache is the cache that
        /// MultiplePaymentTemplatesPageViewModel.Initialize reads by session token.
        /// </summary>
        private void OpenMultiPaymentTemplatesPageCommandExecute(object o) => this.WrapToLoadingWindow(PaymentMultipleTemplateCache, () =>
                UIDispatcher.LoadPage(PersonalAreaPages.MultiplePaymentTemplatesPage));

        private void OpenPaymentTemplatesPageCommandExecute(object o) => this.WrapToLoadingWindow(PaymentTemplateCache, () => 
                UIDispatcher.LoadPage(PersonalAreaPages.PaymentTemplatesPage));

        #region Свойства

        public string Name
        {
            get => this._name;
            set
            {
                // The equality check skips the notification when the value is unchanged, as the
                // Email setter also does.
                if (this._name == value) return;
                this._name = value;
                this.NotifyPropertyChanged(nameof(this.Name));
            }
        }

        public string Email
        {
            get => this._email;
            set
            {
                if (this._email == value) return;
                this._email = value;
                this.NotifyPropertyChanged(nameof(this.Email));
            }
        }
        
        public RelayCommand OpenCreatePaymentPageCommand { get; set; }
        
        public RelayCommand OpenPaymentHistoryPageCommand { get; set; }

        public RelayCommand ExitCommand { get; set; }

        public RelayCommand OpenEditProfilePageCommand { get; set; }

        public RelayCommand OpenCreditCardPageCommand { get; set; }

        public RelayCommand OpenKoshikCodesPageCommand { get; set; }

        public RelayCommand OpenMultiPaymentTemplatesPageCommand { get; set; }

        public RelayCommand OpenPaymentTemplatesPageCommand { get; }

        private void ExitCommandExecute(object obj)
        {
            // The session is cleared before navigation, so the default page starts with no token
            // or phone number.
            PersonalAreaSession.Clear();
            UIDispatcher.LoadDefaultPage();
        }

        #endregion
        
    }
}
