using Garvifen.CctalkLib;
using Interfaces.Device.CoinAcceptor;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens the coin acceptor on the COM port the search manager offers.
    /// </summary>
    public class CoinAcceptorBuilder : ComPortDeviceBuilder<ICoinAcceptor>
    {
        public CoinAcceptorBuilder(ICoinAcceptor device) : base(device, ((CoinAcceptor)device).Open)
        {
        }
    }
}
