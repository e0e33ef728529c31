using System.Runtime.InteropServices;

namespace AXECR98Lib
{
    /// <summary>
    /// Терминал прислал текстовое сообщение о состоянии операции.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IAxECRClass98Events_OnMsgReceivedEventHandler(string RcvdData);
}
