using System.Runtime.InteropServices;

namespace AXECR98Lib
{
    /// <summary>
    /// События компонента AxECR98 в виде событий .NET; подписку ведет _IAxECRClass98Events_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IAxECRClass98Events), typeof(_IAxECRClass98Events_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IAxECRClass98Events_Event
    {
        event _IAxECRClass98Events_OnTrxCompleteEventHandler OnTrxComplete;

        event _IAxECRClass98Events_OnMsgReceivedEventHandler OnMsgReceived;
    }
}
