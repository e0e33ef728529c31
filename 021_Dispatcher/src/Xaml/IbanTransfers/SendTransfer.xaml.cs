/*
 * Page that asks for the receiver's phone for an IBAN transfer. The phone input takes its mask and
 * codes from the service settings and is bound two-way to the "receiver_phone" user variable. On
 * load, a pending auto-advance from the combined page closes the dialog window if the number is
 * incomplete. Otherwise it ticks the processing agreement and runs Next. Next sets the
 * "DontSetFixedPrice" global flag while the pay amount check runs and removes it before requisites
 * validation.
 */
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.IbanTransfers
{
    /// <summary>
    /// Логика взаимодействия для SendTransfer.xaml
    /// </summary>
    public partial class SendTransfer
    {
        public ICommand NextCommand { get; }

        public SendTransfer()
        {
            NextCommand = new RelayCommand(ExecuteNextCommand);
            InitializeComponent();
            // The service's "Phone" settings, the ones the combined page reads for this service.
            Phone.Mask = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Mask");
            Phone.Codes = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Codes");
            // Bound after the mask, so that a stored number is laid into the mask's places.
            Phone.SetBinding(PhoneInput.TextProperty, new Binding("UserVariables[receiver_phone]") { Source = this, Mode = BindingMode.TwoWay });
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();
            // The work is queued at Background priority so it runs after loading has finished and
            // the binding has filled the phone input, which makes IsComplete reflect the stored
            // number.
            if (global::Dispatcher.Xaml.CombinatedCreditCard.CombinedPageAutoNext.Consume())
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    if (!Phone.IsComplete)
                    {
                        UIDispatcher.CloseDialogWindow();
                        return;
                    }
                    Controls.Base.BaseContentControl.Logger.Info("Автоперехід далі з комбінованої сторінки: номер телефону введено правильно.");
                    ProcessingAgreement.IsAgreed = true;
                    ExecuteNextCommand(null);
                }));
            }
        }

        protected void ExecuteNextCommand(object args)
        {
			// The flag lives only until CheckIfNeedEnterPayAmont calls back; the callback removes
			// it before validation starts.
			ClientServiceManager.GlobalVariables.SetValue("DontSetFixedPrice", "1");
			UIDispatcher.CheckIfNeedEnterPayAmont(() => {
                ClientServiceManager.GlobalVariables.RemoveVariable("DontSetFixedPrice");
				RequisitesValidator.BeginValidate();
			});
        }
    }
}
