/*
 * Both methods take the same InPosValidateArgs and return OutPosValidateArgs; only the names
 * differ.
 */
using Garvifen.BusinessObjects;
using System;

namespace Interfaces.Network.Clients
{
    public interface IPosValidateService : IDisposable
    {
        OutPosValidateArgs PosValidateRequest(InPosValidateArgs inRequestArgs);
        OutPosValidateArgs PosValidateZipRequest(InPosValidateArgs inRequestArgs);
    }
}
