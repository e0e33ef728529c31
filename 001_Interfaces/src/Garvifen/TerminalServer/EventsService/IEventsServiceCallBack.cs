using System.ServiceModel;

namespace Garvifen.TerminalServer.EventsService
{
    /// <summary>
    /// Callback side of the duplex IEventsService session; the server calls nothing on it that
    /// the kiosk handles.
    /// </summary>
    [ServiceContract]
    public interface IEventsServiceCallBack
    {
    }
}
