// Plain stand-in for the e-ticket (transport card) reader driver: no reader can be had here, so
// Search finds none and no card is ever inserted.
using System;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers.ETicket;

namespace CardReader.ETicket
{
    public class ETicketCardReader : IETicketCardReader
    {
        public event EventHandler<CommandResult<CardData>> CardInserted;

        public event EventHandler CardRemoved;

        public DeviceType DeviceType => DeviceType.ETicketCardReader;

        public bool IsInitialized => false;

        public bool HasCard => false;

        public CardData CurrentCard => null;

        public bool Search() => false;

        public bool Fill(long payId, decimal amount) => false;

        public string GetModel() => null;

        public string GetSerial() => null;

        public void Close()
        {
        }
    }
}
