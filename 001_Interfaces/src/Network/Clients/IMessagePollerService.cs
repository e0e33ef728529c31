/*
 * Polls for a client confirmation message keyed by a long payment id.
 */
using System;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;

namespace Interfaces.Network.Clients
{
    public interface IMessagePollerService : IDisposable
    {
        ClientConfirmationMessage PollClientConfirmationMessage(long payId);
    }
}
