// Plain stand-in for the NFC bank card reader driver: no reader can be had here, so Search finds
// none and no card is ever inserted.
using System;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;

namespace CardReader.NfcBankCardReader
{
    public class NfcReader : INfcReader
    {
        public event EventHandler<CommandResult<CardData>> CardInserted;

        public event EventHandler CardRemoved;

        public DeviceType DeviceType => DeviceType.NfcReader;

        public bool IsInitialized => false;

        public bool? ІsFound { get; set; } = false;

        public bool Search() => false;

        public string GetModel() => null;

        public string GetSerial() => null;

        public void Close()
        {
        }
    }
}
