// Plain stand-in for ITLlib's SSP command block: what is sent, what came back, and how.
namespace ITLlib
{
    public class SSP_COMMAND
    {
        public string ComPort { get; set; }

        public int BaudRate { get; set; }

        public uint Timeout { get; set; } = 500;

        public byte RetryLevel { get; set; } = 3;

        public byte SSPAddress { get; set; }

        public bool EncryptionStatus { get; set; }

        public SSP_FULL_KEY Key { get; set; } = new SSP_FULL_KEY();

        public byte[] CommandData { get; } = new byte[255];

        public byte CommandDataLength { get; set; }

        public byte[] ResponseData { get; } = new byte[255];

        public byte ResponseDataLength { get; set; }

        public PORT_STATUS ResponseStatus { get; set; }
    }
}
