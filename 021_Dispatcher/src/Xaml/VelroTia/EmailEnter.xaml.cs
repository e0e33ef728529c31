/*
 * Hosts the e-mail entry page for sending a payment notification; the parameterised constructor
 * builds an e-mail view model for the payment and optional batch.
 */
using Dispatcher.Controls;
using Dispatcher.Xaml.VelroTia.ViewModels;
using Interfaces.ClientService;
using System;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Dispatcher.Commands;

namespace Dispatcher.Xaml.VelroTia
{
    /// <summary>
    ///   Логика взаимодействия для EmailEnter.xaml
    /// </summary>
    public partial class EmailEnter : Page
    {
        #region Конструкторы

        public EmailEnter()
        {
            InitializeComponent();
        }

        public EmailEnter(long? payId, NotificationContentType contentType = NotificationContentType.Basic, long? batchId = null)
        {
            // The model is set as DataContext before InitializeComponent, so XAML bindings resolve
            // against it from the start; a null payId makes the model constructor throw.
            InitializeOnLoad = new EmailEnterViewModel(payId, NotificationType.Email, contentType, batchId);
            DataContext = (EmailEnterViewModel)InitializeOnLoad;

            InitializeComponent();
        }

        #endregion

        #region Методы

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RequisitesValidator.CloseKioskLock();
        }

        #endregion
    }
}
