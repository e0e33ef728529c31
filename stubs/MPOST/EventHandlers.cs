// Plain stand-in for the MPOST SDK (MEI bill acceptor): the event handler types of Acceptor.
namespace MPOST
{
    public delegate void ConnectedEventHandler(object sender, System.EventArgs e);
    public delegate void DisconnectedEventHandler(object sender, System.EventArgs e);
    public delegate void EscrowEventHandler(object sender, System.EventArgs e);
    public delegate void StackedEventHandler(object sender, System.EventArgs e);
    public delegate void ReturnedEventHandler(object sender, System.EventArgs e);
    public delegate void RejectedEventHandler(object sender, System.EventArgs e);
    public delegate void PowerUpEventHandler(object sender, System.EventArgs e);
    public delegate void CheatedEventHandler(object sender, System.EventArgs e);
    public delegate void CashBoxAttachedEventHandler(object sender, System.EventArgs e);
    public delegate void CashBoxRemovedEventHandler(object sender, System.EventArgs e);
    public delegate void JamDetectedEventHandler(object sender, System.EventArgs e);
    public delegate void JamClearedEventHandler(object sender, System.EventArgs e);
    public delegate void PauseDetectedEventHandler(object sender, System.EventArgs e);
    public delegate void PauseClearedEventHandler(object sender, System.EventArgs e);
    public delegate void OnFailureEventHandler(object sender, System.EventArgs e);
    public delegate void StackerFullEventHandler(object sender, System.EventArgs e);
    public delegate void NoResponsedEventHandler(object sender, System.EventArgs e);
}
