using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;
using Interfaces.ClientService;
using Interfaces.Network.Clients;

namespace Dispatcher.Xaml.PersonalArea.Factories
{
    /// <summary>
    /// Builds the commands that change the client's payment templates.
    /// </summary>
    public class TemplateCommandsFactory
    {
        private readonly IPersonalAreaService _apiClient;

        public TemplateCommandsFactory(IPersonalAreaService apiClient)
        {
            _apiClient = apiClient;
        }

        /// <summary>
        /// Edits the sum of a listed payment (a client service, or a template line with its
        /// client service) on the money keyboard. The sum of a template line is then saved in the
        /// template on the server.
        /// </summary>
        public RelayCommand CreateUpdateTemplateSumCommand()
        {
            return new RelayCommand(o =>
            {
                var templateItem = o as ClientTemplateWithClientService;
                var clientService = templateItem?.ServiceInfo ?? o as IClientService;
                if (clientService == null)
                {
                    return;
                }

                UIDispatcher.ShowMoneyInputKeyboard(clientService, nextCallback: sum =>
                {
                    var detail = templateItem?.ClientTemplate;
                    if (detail == null)
                    {
                        return;
                    }

                    PageVM.WrapToLoadingWindow(
                        () => _apiClient.UpdatePaymentTemplate(new UpdatePaymentTemplateRequest
                        {
                            ClientTemplateDetailsId = (int)detail.PayId,
                            ClientTemplateId = detail.ClientTemplateId,
                            ServiceId = detail.ServiceId,
                            Amount = clientService.UserMoneyCash ?? 0,
                            Data = detail.PropsStr
                        }),
                        result =>
                        {
                            if (result == null || result.Error)
                            {
                                UIDispatcher.ShowTextMessageBox(KioskApiErrorHandler.GetApiErrorMessageUid(result?.ErrorInfo));
                                return;
                            }
                            detail.PayAmount = clientService.UserMoneyCash;
                        });
                });
            });
        }
    }
}
