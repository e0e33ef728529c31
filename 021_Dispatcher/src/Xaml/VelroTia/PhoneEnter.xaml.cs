using System;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Controls.Panels;
using Gma.QrCodeNet.Encoding;
using log4net;
using Garvifen.BusinessObjects.Payments;
using Dispatcher.Xaml.VelroTia.ViewModels;
using Interfaces.DB.Enums;

namespace Dispatcher.Xaml.VelroTia
{
    /// <summary>
    /// Логика взаимодействия для PhoneEnter.xaml
    /// </summary>
    public partial class PhoneEnter : Page
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public PhoneEnter()
        {
            // Leaves no view model, so Content and the commands are not bound.
            InitializeComponent();
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public PhoneEnter(long? payId)
        {
            // Set before InitializeComponent for the same binding reason as EmailEnter. Always SMS
            // with Basic content and no batch id.
            InitializeOnLoad = new PhoneEnterViewModel(payId, NotificationType.Sms);
            DataContext = (PhoneEnterViewModel)InitializeOnLoad;

            InitializeComponent();
        }

        /// <summary>
        /// Событие загрузки UserControl
        /// </summary>
        /// <param name="e"> Аргументы события</param>
        protected override void OnInitialized(EventArgs e)
        {
            // CloseKioskLock runs after the base initialization, on every construction of this
            // page.
            base.OnInitialized(e);
            RequisitesValidator.CloseKioskLock();
            // The phone pages' mask and codes: without a Mask the number is never complete.
            Phone.Mask = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.PhoneInputMask);
            Phone.Codes = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.PhoneInputCodes);
        }
    }
}
