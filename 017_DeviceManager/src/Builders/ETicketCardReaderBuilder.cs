using CardReader.ETicket;
using Interfaces.Device.Builders;
using Interfaces.Device.Readers.ETicket;

namespace DeviceManager.Builders
{
    /// <summary>
    /// The ETicketCardReader finds its device itself (Search); Open tells whether it is connected.
    /// </summary>
    public class ETicketCardReaderBuilder : IAutoSearchDeviceBuilder<IETicketCardReader>
    {
        private readonly ETicketCardReader _device;

        public ETicketCardReaderBuilder(IETicketCardReader device)
        {
            _device = (ETicketCardReader)device;
        }

        public IETicketCardReader Device => _device;

        public bool IsBusy => false;

        public bool Open(bool needPing) => _device.IsInitialized;

        public bool Search() => _device.Search();
    }
}
