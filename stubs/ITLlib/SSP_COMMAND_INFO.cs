// Plain stand-in for ITLlib's record of the last packets sent and received.
namespace ITLlib
{
    public class SSP_COMMAND_INFO
    {
        public bool Encrypted { get; set; }
    }
}
