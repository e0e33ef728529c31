using System;

namespace Interfaces
{
    /// <summary>
    /// The Kiosk.Api client as the bank (BNK) pages hold it.
    /// </summary>
    public interface IBNCController : IDisposable
    {
    }
}
