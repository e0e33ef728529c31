
/*
 * Wraps an INetworkInterface with a priority, a connection flag and a traffic count; IComparable
 * lets lists of wrappers be sorted directly.
 */
namespace Interfaces.Network
{
    public interface INetworkInterfaceWrapper : System.IComparable<INetworkInterfaceWrapper>
    {
        INetworkInterface Interface { get; }
        int Priority { get; set; }
        bool IsConnected { get; set; }
        long TrafficUsage { get; }

        bool Disconnect();
        bool Connect();
    }
}
