using System.Runtime.InteropServices;
namespace AXECR98Lib
{
// Simple sink helper. Instances of this class are passed to the connection point's Advise().
// Its members are accessed by _IAxECRClass98Events_EventProvider.
[System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
public sealed class _IAxECRClass98Events_SinkHelper : AXECR98Lib._IAxECRClass98Events{
    public _IAxECRClass98Events_OnTrxCompleteEventHandler m_OnTrxCompleteDelegate;
    public _IAxECRClass98Events_OnMsgReceivedEventHandler m_OnMsgReceivedDelegate;
    /// <summary>
    /// Cookie returned by Advise for this sink. Unadvise needs it to disconnect exactly this sink.
    /// </summary>
    public int m_dwCookie;

    // Method that implements the inbound interface dispinterface _IAxECRClass98Events
    public void OnTrxComplete(uint id) {
        // Each sink carries only one of the two delegates. The other event finds null here and is
        // dropped.
        if(m_OnTrxCompleteDelegate != null) m_OnTrxCompleteDelegate(id);
    }

    // Method that implements the inbound interface dispinterface _IAxECRClass98Events
    public void OnMsgReceived(string RcvdData) {
        if(m_OnMsgReceivedDelegate != null) m_OnMsgReceivedDelegate(RcvdData);
    }

    internal _IAxECRClass98Events_SinkHelper() {
        m_dwCookie = 0;
        m_OnTrxCompleteDelegate = null;
        m_OnMsgReceivedDelegate = null;
    }
}
}
