/*
 * Settlement takes an optional merchantId, null when omitted; ForceSettlement takes a reason
 * string.
 */
using System;
using Interfaces.PosTerminal.Models;

namespace Interfaces.PosTerminal
{
    public interface IPosSettlementManager : IInitializable, IDisposable
    {
        SettlementOperationResult Settlement(byte? merchantId = null);
        void ForceSettlement(string reason);
    }
}
