// Plain stand-in for the MPOST SDK's Acceptor (MEI bill acceptor driver). No MEI device can be
// had here, so Open finds none: Connected stays false and the caller goes on to its "not found"
// path. The Raise...Event methods raise their events, as the validator's own flow expects.
using System;

namespace MPOST
{
    public class Acceptor
    {
        public event ConnectedEventHandler OnConnected;
        public event DisconnectedEventHandler OnDisconnected;
        public event EscrowEventHandler OnEscrow;
        public event StackedEventHandler OnStacked;
        public event ReturnedEventHandler OnReturned;
        public event RejectedEventHandler OnRejected;
        public event PowerUpEventHandler OnPowerUp;
        public event CheatedEventHandler OnCheated;
        public event CashBoxAttachedEventHandler OnCashBoxAttached;
        public event CashBoxRemovedEventHandler OnCashBoxRemoved;
        public event JamDetectedEventHandler OnJamDetected;
        public event JamClearedEventHandler OnJamCleared;
        public event PauseDetectedEventHandler OnPauseDetected;
        public event PauseClearedEventHandler OnPauseCleared;
        public event OnFailureEventHandler OnFailure;
        public event StackerFullEventHandler OnStackerFull;
        public event NoResponsedEventHandler OnNoResponsed;

        public bool Connected { get; private set; }

        public string DevicePortName { get; private set; } = string.Empty;

        public State DeviceState { get; private set; } = State.Disconnected;

        public bool EnableAcceptance { get; set; }

        public bool CashBoxAttached { get; private set; }

        public bool CashBoxFull { get; private set; }

        public BNFStatus BNFStatus { get; private set; } = BNFStatus.Unknown;

        public Bill Bill { get; private set; }

        public Bill[] BillValues { get; private set; }

        public bool[] BillValueEnables { get; private set; }

        public bool CapDeviceType { get; private set; }

        public string DeviceType { get; private set; } = string.Empty;

        public bool CapDeviceSerialNumber { get; private set; }

        public string DeviceSerialNumber { get; private set; } = string.Empty;

        public string ApplicationID { get; private set; } = string.Empty;

        public string ApplicationPN { get; private set; } = string.Empty;

        public string VariantID { get; private set; } = string.Empty;

        public string VariantPN { get; private set; } = string.Empty;

        /// <summary>
        /// No device answers on any port here: the acceptor stays disconnected.
        /// </summary>
        public void Open(string portName, PowerUp powerUp)
        {
            Connected = false;
            DeviceState = State.Disconnected;
        }

        public void Close()
        {
            Connected = false;
            DeviceState = State.Disconnected;
        }

        public void SoftReset()
        {
        }

        public void EscrowStack()
        {
        }

        public void EscrowReturn()
        {
        }

        public void EnableSecureMode(bool secureMode)
        {
        }

        public void RaiseConnectedEvent() => OnConnected?.Invoke(this, EventArgs.Empty);

        public void RaiseDisconnectedEvent() => OnDisconnected?.Invoke(this, EventArgs.Empty);

        public void RaiseReturnedEvent() => OnReturned?.Invoke(this, EventArgs.Empty);

        public void RaiseCashBoxRemovedEvent() => OnCashBoxRemoved?.Invoke(this, EventArgs.Empty);
    }
}
