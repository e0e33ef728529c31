/*
 * Event data describing one accepted coin: its name, monetary value, byte code and route path. All
 * four are get-only, so they are fixed by the constructor and handlers cannot change them.
 */
using System;

namespace Interfaces.Device.CoinAcceptor
{
    public class CoinAcceptorCoinEventArgs : EventArgs
    {
        #region Constructors

        public CoinAcceptorCoinEventArgs(string coinName, decimal coinValue, byte coinCode, byte routePath)
        {
            this.CoinName = coinName;
            this.CoinValue = coinValue;
            this.CoinCode = coinCode;
            this.RoutePath = routePath;
        }

        #endregion Constructors

        #region Public Properties

        public string CoinName { get; }

        public decimal CoinValue { get; }

        public byte CoinCode { get; }

        public byte RoutePath { get; }

        #endregion Public Properties
    }
}
