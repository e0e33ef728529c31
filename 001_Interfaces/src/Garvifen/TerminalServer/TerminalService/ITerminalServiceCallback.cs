using System.ServiceModel;

namespace Garvifen.TerminalServer.TerminalService
{
    /// <summary>
    /// Callback side of the duplex ITerminalService session; the server calls nothing on it that
    /// the kiosk handles.
    /// </summary>
    [ServiceContract]
    public interface ITerminalServiceCallback
    {
    }
}
