using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;
using Interfaces.Network.Clients;
using Network.ServiceClients.Model;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels
{
    /// <summary>
    /// Saves a paid payment as a template of the client signed in to the personal area.
    /// </summary>
    public class SavePaymentAsTemplateCommand
    {
        private readonly IPersonalAreaService _apiClient;
        private readonly PersonalAreaSession _session;

        public SavePaymentAsTemplateCommand(IPersonalAreaService apiClient, PersonalAreaSession session)
        {
            _apiClient = apiClient;
            _session = session;
            // Only a client signed in to the personal area has templates.
            SavePaymentAsTemplate = new RelayCommand(Execute, o => !string.IsNullOrEmpty(_session?.Token));
        }

        /// <summary>The command; its parameter is the payment id.</summary>
        public RelayCommand SavePaymentAsTemplate { get; }

        private void Execute(object parameter)
        {
            var paymentId = parameter.ToNullableLong();
            if (paymentId == null)
            {
                return;
            }

            PageVM.WrapToLoadingWindow(
                () => _apiClient.SavePaymentAsTemplate(new PaymentIdRequest { PaymentId = paymentId.Value }),
                result =>
                {
                    if (result == null || result.Error)
                    {
                        UIDispatcher.ShowTextMessageBox(KioskApiErrorHandler.GetApiErrorMessageUid(result?.ErrorInfo));
                        return;
                    }

                    UIDispatcher.CloseDialogWindow();
                });
        }
    }
}
