// Plain stand-in for ITLlib's SSP key-exchange numbers.
namespace ITLlib
{
    public class SSP_KEYS
    {
        public ulong Generator { get; set; }
        public ulong Modulus { get; set; }
        public ulong HostRandom { get; set; }
        public ulong HostInter { get; set; }
        public ulong SlaveInterKey { get; set; }
        public ulong KeyHost { get; set; }
    }
}
