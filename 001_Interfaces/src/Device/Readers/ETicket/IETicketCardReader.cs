using System;

namespace Interfaces.Device.Readers.ETicket
{
    /// <summary>
    /// Reader of the e-ticket (transport) card that a payment tops up.
    /// </summary>
    public interface IETicketCardReader : IDevice
    {
        event EventHandler<CommandResult<CardData>> CardInserted;

        event EventHandler CardRemoved;

        bool HasCard { get; }

        CardData CurrentCard { get; }

        /// <summary>
        /// Writes the amount paid under payId onto the card in the reader.
        /// </summary>
        bool Fill(long payId, decimal amount);
    }
}
