// Plain stand-in for ITLlib's status of an SSP exchange.
namespace ITLlib
{
    public enum PORT_STATUS
    {
        PORT_CLOSED,
        PORT_OPEN,
        PORT_ERROR,
        SSP_REPLY_OK,
        SSP_PACKET_ERROR,
        SSP_CMD_TIMEOUT,
        SSP_REPLY_TIMEOUT = SSP_CMD_TIMEOUT
    }
}
