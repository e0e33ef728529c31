// Plain stand-in for ITLlib's SSP encryption key: the fixed half and the negotiated half.
namespace ITLlib
{
    public class SSP_FULL_KEY
    {
        public ulong FixedKey { get; set; }
        public ulong VariableKey { get; set; }
    }
}
