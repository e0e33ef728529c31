using System.ServiceModel;

namespace Garvifen.TerminalServer.UpdatesService
{
    /// <summary>
    /// Callback side of the duplex IUpdatesService session; the server calls nothing on it that
    /// the kiosk handles.
    /// </summary>
    [ServiceContract]
    public interface IUpdatesServiceCallback
    {
    }
}
