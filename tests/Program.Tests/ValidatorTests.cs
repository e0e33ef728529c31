using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Garvifen.Terminal.Devices.Validators.CashCode;
using Interfaces.CashValidator.Enums;
using SettingsConfig;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The CashCode driver runs its own CCNET code over a pseudo-terminal; on the other end a
    /// small device answers that protocol (frames, CRC16, bill table, poll states).
    /// </summary>
    [Collection("DependencyManager")]
    public class ValidatorTests
    {
        private const byte Idling = 0x14, Accepting = 0x15, Rejecting = 0x1C, CassetteRemoved = 0x42, Escrow = 0x80;
        /// <summary>
        /// Table position 6 is bills[6 % 3] = 1 times 10 to the power 6 / 3 = 2, giving 100 UAH.
        /// </summary>
        private const byte Index100Uah = 6;

        public ValidatorTests()
        {
            Fake.Shared(() => new SettingsManager { Settings = new Settings() });
        }

        [Fact]
        public void InsertedBillIsReportedAsEscrowedThenStackedWithItsNominal()
        {
            using (var device = new CcnetDevice())
            using (var run = new ValidatorRun(device))
            {
                // The kiosk stacks a bill from its escrow handler.
                run.Validator.EscrowBill += (s, e) => run.Validator.StackBill();
                run.OpenAndEnable();

                // Each array is the answer to one poll, handed out in order; the last one repeats.
                device.Then(new[] { Accepting }, new[] { Escrow, Index100Uah });

                run.WaitFor("stacked");
                Assert.Equal(new[] { $"escrow 100 {ValidatorCurrency.UAH}", $"stacked 100 {ValidatorCurrency.UAH}" },
                    run.Log.Where(x => x.StartsWith("escrow") || x.StartsWith("stacked")).ToArray());
            }
        }

        [Fact]
        public void RejectedBillAndRemovedCassetteRaiseTheirEvents()
        {
            using (var device = new CcnetDevice())
            using (var run = new ValidatorRun(device))
            {
                run.OpenAndEnable();

                // The byte after Rejecting is the reason, which the driver must report as
                // Insertion.
                device.Then(new[] { Accepting }, new[] { Rejecting, (byte)0x60 }, new[] { Idling }, new[] { CassetteRemoved });

                run.WaitFor("cassette removed");
                Assert.Contains("rejected " + ValidatorRejectCode.Insertion, run.Log);
                Assert.DoesNotContain(run.Log, x => x.StartsWith("escrow") || x.StartsWith("stacked"));
            }
        }

        [Fact]
        public void AnswersWithBadCrcAreRefusedAndEndInValidatorError()
        {
            using (var device = new CcnetDevice())
            using (var run = new ValidatorRun(device))
            {
                run.OpenAndEnable();

                // From here on every answer fails its CRC. The driver must NAK them and end in
                // ValidatorError without reporting the escrow.
                device.CorruptCrc = true;
                device.Then(new[] { Escrow, Index100Uah });

                run.WaitFor("validator error");
                Assert.True(device.NakCount > 0);
                Assert.DoesNotContain(run.Log, x => x.StartsWith("escrow"));
            }
        }

        [Fact]
        public void BillOutsideTheTableIsLeftUnreportedAndPollingGoesOn()
        {
            using (var device = new CcnetDevice())
            using (var run = new ValidatorRun(device))
            {
                run.OpenAndEnable();

                // The device's table holds positions 0 to 8 only.
                device.Then(new[] { Accepting }, new[] { Escrow, (byte)20 }, new[] { Idling }, new[] { CassetteRemoved });

                run.WaitFor("cassette removed");
                Assert.DoesNotContain(run.Log, x => x.StartsWith("escrow"));
            }
        }

        /// <summary>
        /// One validator on the device's port, with its events written to Log.
        /// </summary>
        private sealed class ValidatorRun : IDisposable
        {
            public readonly PtyCashCodeValidator Validator;
            public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

            public ValidatorRun(CcnetDevice device)
            {
                // The driver posts its events to the SynchronizationContext it is built on. xunit's
                // own context waits for every operation started on it to complete, and the driver's
                // lasts as long as the driver, so it is built on none: events go to the thread pool.
                var testContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    Validator = new PtyCashCodeValidator(device.SlavePath);
                }
                finally
                {
                    // The context is restored even if the constructor throws, so the rest of the
                    // test runs under xunit's context.
                    SynchronizationContext.SetSynchronizationContext(testContext);
                }
                Validator.Disabled += (s, e) => Log.Enqueue("disabled");
                Validator.Idling += (s, e) => Log.Enqueue("idling");
                Validator.EscrowBill += (s, e) => Log.Enqueue($"escrow {e.Denomination} {e.ValidatorCurrency}");
                Validator.BillStacked += (s, e) => Log.Enqueue($"stacked {e.Denomination} {e.ValidatorCurrency}");
                Validator.RejectingBill += (s, e) => Log.Enqueue("rejected " + e.ValidatorRejectCode);
                Validator.CassetteRemoved += (s, e) => Log.Enqueue("cassette removed");
                Validator.ValidatorError += (s, e) => Log.Enqueue("validator error");
            }

            public void OpenAndEnable()
            {
                Validator.Open();
                // Open ends in the disabled state from the device's initial queue. Enabling makes
                // the device queue Idling.
                WaitFor("disabled");
                Validator.Enable(true);
                WaitFor("idling");
            }

            public void WaitFor(string entry)
            {
                var end = DateTime.UtcNow.AddSeconds(20);
                while (!Log.Any(x => x.StartsWith(entry)))
                {
                    // On timeout, the failure message lists every event seen so far.
                    Assert.True(DateTime.UtcNow < end, $"no '{entry}' event; got: {string.Join(", ", Log)}");
                    Thread.Sleep(20);
                }
            }

            public void Dispose()
            {
                Validator.Close();
                Validator.StopPolling();
            }
        }

        /// <summary>
        /// The driver with its port opened on the pseudo-terminal; the rest is the driver's own code.
        /// </summary>
        private sealed class PtyCashCodeValidator : CashCodeValidator
        {
            private readonly string _path;

            public PtyCashCodeValidator(string path)
            {
                _path = path;
                ReadTimeout = 300;
            }

            public override void Detect()
            {
                lock (m_ComPort)
                {
                    ClosePort();
                    // The port is opened on the pseudo-terminal's slave path, and Identify then
                    // talks to the device over it.
                    PseudoTerminal.Attach(m_ComPort, _path, m_ReadTimeout, m_WriteTimeout);
                    m_PortName = _path;
                    Identify();
                }
            }

            public void StopPolling()
            {
                m_ExitEvent.Set();
                // Waits at most 5 seconds, so a poll thread that does not stop cannot hold up the
                // test.
                m_PollThread?.Join(5000);
            }
        }

        /// <summary>
        /// A CashCode bill validator on the master side of a pseudo-terminal: answers CCNET frames
        /// (reset, identification, bill table, status, enable, stack, poll) and hands out the poll
        /// states queued with Then; a state is repeated until the next one is due.
        /// </summary>
        private sealed class CcnetDevice : PseudoTerminal
        {
            public volatile bool CorruptCrc;
            public int NakCount;

            private readonly Queue<byte[]> _polls = new Queue<byte[]>();
            /// <summary>
            /// Until the first poll dequeues a state, this one is answered.
            /// </summary>
            private byte[] _state = { 0x19 };
            private byte _escrowIndex;

            public CcnetDevice()
            {
                // The states a freshly reset device reports. The last one repeats until Enable
                // queues Idling.
                Then(new byte[] { 0x13 }, new byte[] { 0x19 });
            }

            public void Then(params byte[][] states)
            {
                lock (_polls)
                {
                    foreach (var state in states)
                    {
                        // The index is remembered so that the stacked state queued after STACK
                        // reports the same bill.
                        if (state[0] == Escrow)
                            _escrowIndex = state[1];
                        _polls.Enqueue(state);
                    }
                }
            }

            protected override void Received(List<byte> input)
            {
                // Frame layout: sync 0x02, address, total length including CRC, command, data,
                // then 2 CRC bytes; at least 6 bytes in all.
                while (input.Count >= 3)
                {
                    // Bytes before a sync byte are dropped one at a time.
                    if (input[0] != 0x02)
                    {
                        input.RemoveAt(0);
                        continue;
                    }
                    int len = input[2];
                    // A partial frame stays in input until the rest of its bytes arrive.
                    if (len < 6 || input.Count < len)
                        break;
                    var frame = input.GetRange(0, len).ToArray();
                    input.RemoveRange(0, len);
                    Answer(frame);
                }
            }

            private void Answer(byte[] frame)
            {
                var cmd = frame[3];
                // ACK and NAK are 6-byte frames with no data and get no answer.
                if (frame.Length == 6 && cmd == 0x00)
                    return;                                    // ACK from the host
                if (frame.Length == 6 && cmd == 0xFF)
                {
                    Interlocked.Increment(ref NakCount);       // NAK from the host
                    return;
                }

                // Commands without data of their own are answered with the single byte 0x00.
                byte[] data = { 0x00 };
                switch (cmd)
                {
                    case 0x33:                                 // POLL
                        lock (_polls)
                            if (_polls.Count > 0)
                                _state = _polls.Dequeue();
                        data = _state;
                        break;
                    case 0x37:                                 // IDENTIFICATION
                        data = Encoding.ASCII.GetBytes("SM-UA1115      " + "41K000123456" + "\0\0\0\0\0\0\0");
                        break;
                    case 0x41:                                 // GET BILL TABLE: 1, 2, 5, 10 ... 500 UAH
                        // 24 entries of 5 bytes: nominal digit, 3-letter country code, power of
                        // ten. Only entries 0 to 8 are filled. For example, i = 4 gives 2 × 10^1 =
                        // 20.
                        data = new byte[24 * 5];
                        var bills = new[] { 1, 2, 5 };
                        for (var i = 0; i < 9; i++)
                        {
                            data[i * 5] = (byte)bills[i % 3];
                            Encoding.ASCII.GetBytes("UKR").CopyTo(data, i * 5 + 1);
                            data[i * 5 + 4] = (byte)(i / 3);
                        }
                        break;
                    case 0x31:                                 // GET STATUS: bills 0-8 enabled
                        data = new byte[] { 0x00, 0x01, 0xFF, 0x00, 0x00, 0x00 };
                        break;
                    case 0x34:                                 // ENABLE BILL TYPES
                        // Any nonzero enable byte counts as enabling; all zero queues nothing.
                        if (frame[4] != 0 || frame[5] != 0 || frame[6] != 0)
                            Then(new[] { Idling });
                        break;
                    case 0x35:                                 // STACK
                        // The stacked state carries the index from the last escrow, so the driver
                        // reports the same nominal.
                        Then(new byte[] { 0x17 }, new byte[] { 0x81, _escrowIndex }, new[] { Idling });
                        break;
                }

                var answer = new byte[data.Length + 5];
                answer[0] = 0x02;
                answer[1] = 0x03;
                // The length counts the whole frame: one data byte gives 6.
                answer[2] = (byte)answer.Length;
                data.CopyTo(answer, 3);
                // CRC covers everything but its own two bytes and is written low byte first.
                var crc = Crc16(answer, answer.Length - 2);
                if (CorruptCrc)
                    crc ^= 0x5A5A;
                answer[answer.Length - 2] = (byte)crc;
                answer[answer.Length - 1] = (byte)(crc >> 8);
                Write(answer);
            }

            private static ushort Crc16(byte[] data, int count)
            {
                // Reflected polynomial 0x8408 with start value 0, processing each byte low bit
                // first.
                uint crc = 0;
                for (var i = 0; i < count; i++)
                {
                    crc ^= data[i];
                    for (var bit = 0; bit < 8; bit++)
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408u : crc >> 1;
                }
                return (ushort)crc;
            }
        }
    }
}
