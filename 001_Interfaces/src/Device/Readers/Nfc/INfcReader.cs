using System;

namespace Interfaces.Device.Readers.Nfc
{
    /// <summary>
    /// Contactless (NFC) card reader: raises CardInserted with the card read and CardRemoved when
    /// it is taken away. ІsFound records that a search found the reader.
    /// </summary>
    public interface INfcReader : IDevice
    {
        event EventHandler<CommandResult<CardData>> CardInserted;

        event EventHandler CardRemoved;

        bool? ІsFound { get; set; }
    }
}
