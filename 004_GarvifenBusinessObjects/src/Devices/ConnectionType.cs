/*
 * Device connection kinds, numbered from 1; default 0 matches no member.
 */
namespace Garvifen.BusinessObjects.Devices
{
    public enum ConnectionType
    {
        USB = 1,
        TCP_IP = 2,
        Serial = 3,
        Ethernet = 4
    }
}
