namespace Interfaces.Device.CoinAcceptor
{
    /// <summary>
    /// Kind of error a coin acceptor reports with CoinAcceptorErrorEventArgs.
    /// </summary>
    public enum CoinAcceptorErrors
    {
        Unknown
    }
}
