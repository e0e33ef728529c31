using System.Collections.Generic;

namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITLPayout
{
    /// <summary>
    /// SSP commands whose failed send is handed back to the caller as false instead of throwing:
    /// those the callers answer themselves (sync and key exchange while searching for the unit, the
    /// setup request, and the poll).
    /// </summary>
    public static class PayoutCommands
    {
        public static readonly HashSet<byte> NotLogErrorCmds = new HashSet<byte>
        {
            0x11, // sync
            0x4A, // set generator
            0x4B, // set modulus
            0x4C, // request key exchange
            0x05, // setup request
            0x07  // poll
        };
    }
}
