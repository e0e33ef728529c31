// Plain stand-in for the ccTalk coin acceptor driver: no coin acceptor can be had here, so Open
// finds none and no coin is ever accepted.
using System;
using Interfaces.Device;
using Interfaces.Device.CoinAcceptor;

namespace Garvifen.CctalkLib
{
    public class CoinAcceptor : ICoinAcceptor
    {
        public event EventHandler<CoinAcceptorCoinEventArgs> CoinAccepted;

        public event EventHandler<CoinAcceptorErrorEventArgs> ErrorMessageAccepted;

        public DeviceType DeviceType => DeviceType.CoinAcceptor;

        public bool IsInitialized => false;

        public bool Open(string portName) => false;

        public void EnableReceive()
        {
        }

        public void DisableReceive()
        {
        }

        public void SetMaxNominal(decimal maxNominal)
        {
        }

        public string GetModel() => null;

        public string GetSerial() => null;

        public void Close()
        {
        }
    }
}
