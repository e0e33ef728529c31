using System.Runtime.InteropServices;

namespace AXECR98Lib
{
    /// <summary>
    /// Исходящий (событийный) dispinterface компонента AxECR98: завершение операции и сообщение терминала.
    /// Его реализует _IAxECRClass98Events_SinkHelper, который подключается к точке соединения компонента.
    /// </summary>
    [ComImport]
    [Guid("EFA160AE-6EBB-11D8-8ED8-B87A66FC103A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IAxECRClass98Events
    {
        [DispId(1)]
        void OnTrxComplete(uint id);

        [DispId(2)]
        void OnMsgReceived([MarshalAs(UnmanagedType.BStr)] string RcvdData);
    }
}
