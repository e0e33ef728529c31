using System.Runtime.InteropServices;

namespace AXECR98Lib
{
    /// <summary>
    /// Операция терминала завершена; id - код результата (0 - успех).
    /// </summary>
    [ComVisible(false)]
    public delegate void _IAxECRClass98Events_OnTrxCompleteEventHandler(uint id);
}
