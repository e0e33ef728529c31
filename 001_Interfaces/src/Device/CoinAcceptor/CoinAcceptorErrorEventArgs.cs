/*
 * Event data pairing a CoinAcceptorErrors value with a text message; both properties are get-only,
 * so they are fixed at construction.
 */
using System;

namespace Interfaces.Device.CoinAcceptor
{
    public class CoinAcceptorErrorEventArgs : EventArgs
    {
        #region Constructors

        public CoinAcceptorErrorEventArgs(CoinAcceptorErrors error, string errorMessage)
        {
            this.Error = error;
            this.ErrorMessage = errorMessage;
        }

        #endregion Constructors

        #region Public Properties

        public CoinAcceptorErrors Error { get; }

        public string ErrorMessage { get; }

        #endregion Public Properties
    }
}
