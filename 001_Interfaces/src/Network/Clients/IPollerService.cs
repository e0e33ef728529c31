/*
 * Generic poll call: request and response must be classes implementing the poll-push request and
 * response interfaces.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;
using System;

namespace Interfaces.Network.Clients
{
    public interface IPollerService<Request, Response> : IDisposable
        where Request : class, IBasePollPushRequest
        where Response : class, IBasePollPushResponce
    {
        Response Poll(Request request);
    }
}
