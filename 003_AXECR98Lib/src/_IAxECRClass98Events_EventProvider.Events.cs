namespace AXECR98Lib
{
    // The events of _IAxECRClass98Events_Event, handed on to the provider's add_ and remove_ methods.
    internal sealed partial class _IAxECRClass98Events_EventProvider
    {
        event _IAxECRClass98Events_OnTrxCompleteEventHandler _IAxECRClass98Events_Event.OnTrxComplete
        {
            add { add_OnTrxComplete(value); }
            remove { remove_OnTrxComplete(value); }
        }

        event _IAxECRClass98Events_OnMsgReceivedEventHandler _IAxECRClass98Events_Event.OnMsgReceived
        {
            add { add_OnMsgReceived(value); }
            remove { remove_OnMsgReceived(value); }
        }
    }
}
