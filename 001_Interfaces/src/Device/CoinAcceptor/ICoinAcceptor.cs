using System;

namespace Interfaces.Device.CoinAcceptor
{
    /// <summary>
    /// Coin acceptor: takes coins while receiving is enabled and reports each coin or error.
    /// </summary>
    public interface ICoinAcceptor : IDevice
    {
        event EventHandler<CoinAcceptorCoinEventArgs> CoinAccepted;

        event EventHandler<CoinAcceptorErrorEventArgs> ErrorMessageAccepted;

        void EnableReceive();

        void DisableReceive();

        /// <summary>
        /// Coins above this value are refused.
        /// </summary>
        void SetMaxNominal(decimal maxNominal);
    }
}
