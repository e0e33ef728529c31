using CardReader.ETicket;
using Interfaces.Device.Readers.ETicket;

namespace DeviceManager.Builders
{
    /// <summary>
    /// The e-ticket card reader finds its device itself (Search); Open tells whether it is connected.
    /// </summary>
    public class ETicketCardReaderBuilder : AutoSearchDeviceBuilder<IETicketCardReader>
    {
        public ETicketCardReaderBuilder(IETicketCardReader device) : base(device, ((ETicketCardReader)device).Search)
        {
        }
    }
}
