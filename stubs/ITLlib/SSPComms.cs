// Plain stand-in for ITLlib.SSPComms, the SSP link to an ITL bill validator. No SSP device can be
// had here: the port is never opened and no command gets an answer, so the validator's search ends
// in its "not found" path. The key exchange arithmetic (Diffie-Hellman over 64-bit numbers) is done
// for real.
using System;
using System.IO.Ports;
using System.Security.Cryptography;

namespace ITLlib
{
    public class SSPComms
    {
        /// <summary>
        /// No SSP device here: returns false with an unopened port.
        /// </summary>
        public bool OpenSSPComPort(string portName, int baudRate, out SerialPort port)
        {
            port = new SerialPort();
            return false;
        }

        /// <summary>
        /// No device answers: the command fails with a timeout status.
        /// </summary>
        public bool SSPSendCommand(SSP_COMMAND cmd, SSP_COMMAND_INFO info)
        {
            cmd.ResponseDataLength = 0;
            cmd.ResponseStatus = PORT_STATUS.SSP_REPLY_TIMEOUT;
            return false;
        }

        /// <summary>
        /// Picks the generator, the modulus and the host's random number, and computes the host
        /// intermediate key (generator ^ random mod modulus).
        /// </summary>
        public bool InitiateSSPHostKeys(SSP_KEYS keys, SSP_COMMAND cmd)
        {
            keys.Generator = RandomPrime();
            keys.Modulus = RandomPrime();
            if (keys.Generator < keys.Modulus)
            {
                var swap = keys.Generator;
                keys.Generator = keys.Modulus;
                keys.Modulus = swap;
            }
            keys.HostRandom = RandomNumber() % keys.Modulus;
            keys.HostInter = ModPow(keys.Generator, keys.HostRandom, keys.Modulus);
            return true;
        }

        /// <summary>
        /// The shared key: slave intermediate key ^ host random mod modulus.
        /// </summary>
        public bool CreateSSPHostEncryptionKey(SSP_KEYS keys)
        {
            keys.KeyHost = ModPow(keys.SlaveInterKey, keys.HostRandom, keys.Modulus);
            return true;
        }

        /// <summary>
        /// All numbers stay below 2^32, so a product fits in 64 bits.
        /// </summary>
        private static ulong ModPow(ulong value, ulong exponent, ulong modulus)
        {
            ulong result = 1;
            value %= modulus;
            while (exponent > 0)
            {
                if ((exponent & 1) != 0)
                    result = result * value % modulus;
                value = value * value % modulus;
                exponent >>= 1;
            }
            return result;
        }

        private static ulong RandomNumber()
        {
            var bytes = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0) >> 33;
        }

        private static ulong RandomPrime()
        {
            var candidate = RandomNumber() | 1;
            while (!IsPrime(candidate))
                candidate += 2;
            return candidate;
        }

        private static bool IsPrime(ulong n)
        {
            if (n < 2) return false;
            for (ulong d = 2; d * d <= n; d++)
                if (n % d == 0) return false;
            return true;
        }
    }
}
