using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

namespace Garvifen.Dispatcher.Domain.Features
{
    /// <summary>
    /// Takes the payment method types the server sent into the terminal.
    /// </summary>
    public interface IUpdatePaymentMethodsDomainCommand
    {
        /// <summary>
        /// Returns the number of payment method types kept.
        /// </summary>
        int Execute(GetPaymentMethodsResponse response);
    }
}
