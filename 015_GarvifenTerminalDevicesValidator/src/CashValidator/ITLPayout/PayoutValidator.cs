/*
 * Drives a cash validator with a payout store over a serial link using the ITLlib SSP classes.
 * Most operations fill the single shared SSP_COMMAND cmd with a command byte and payload, send it
 * through SendCommand, and check the first response byte with CheckGenericResponses, which throws
 * ValidatorException on the error codes it knows. Open runs Detect, which finds or uses a port,
 * negotiates keys, runs Identify to learn unit type, firmware, channels and denominations, then
 * runs Reset and Setup. A background thread then runs PollThreadProc, which calls Poll to turn
 * each raw reply into PollResponse entries, filters repeats, folds some sequences into IDLING and
 * raises the base-class events. Device traffic is serialized on the static locker, and money
 * crosses the wire multiplied by 100 and is divided by 100 on the way back.
 */
using ITLlib;
using log4net;
using Garvifen.BusinessObjects;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Utilities;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.CashValidator.Objects;
using Interfaces.Exceptions;
using Polly;

namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITLPayout
{
    /// <summary>
    /// Implements the BaseValidator contract for payout-capable units. Instance state such as cmd,
    /// keys, the channel tables and the unit type is empty after construction, is filled during
    /// Detect, Identify and NegotiateKeys, and is put back to its constructed values by Dispose.
    /// </summary>
    public class PayoutValidator : BaseValidator
    {
        private static readonly ILog log = LogManager.GetLogger(@"PayoutValidator");

        /// <summary>
        /// Static, so one lock is shared by every PayoutValidator instance in the process rather
        /// than one per device. Methods take it again when they nest (Reset calling SendSync, Poll
        /// calling QueryRejection through SendCommand). This works because C# lock is re-entrant on
        /// the same thread.
        /// </summary>
        private static object locker = new object();
        private string portName = "-1";
        /// <summary>
        /// Cleared by SendCommand when the last command was HoldBill's 0x18, and by Poll when a
        /// note reaches escrow. While it is false, Poll returns the cached state without sending
        /// anything. It is set again by SendCommand for any other command, or by PollThreadProc
        /// when IdlingTime runs out.
        /// </summary>
        private bool NeedToSendPoll = true;
        private SSPComms eSSP;
        private SSP_KEYS keys;
        /// <summary>
        /// Shared command buffer that nearly every method reuses. Its CommandData, ResponseData,
        /// EncryptionStatus and Key are overwritten on each call, so a caller must read the
        /// response before another command runs; holding locker across the send and the read keeps
        /// that order.
        /// </summary>
        private SSP_COMMAND cmd;
        private SSP_FULL_KEY sspKey;
        private SSP_COMMAND_INFO info;
        /// <summary>
        /// Built by Identify as two characters, a dot and two more characters. It is reset to empty
        /// at the start of each Identify, so it stays partial if Identify aborts on a bad
        /// character.
        /// </summary>
        private string firmware = string.Empty;
        /// <summary>
        /// Raw unit type byte taken from Identify. The constructor's 0xFF falls into the default
        /// case of UnitType and reads as "Unknown Type" until Identify succeeds.
        /// </summary>
        private char m_UnitType;
        private int m_NumStackedNotes;
        private int m_NumberOfChannels;
        private int m_ValueMultiplier;
        /// <summary>
        /// Holds one entry per channel in channel order, so the list index equals the channel
        /// number minus 1. GetBillInfo(int), IsBillSupported and GetBillIndex all rely on that
        /// alignment.
        /// </summary>
        private List<BillInfo> m_UnitDataList;
        /// <summary>
        /// Maps each channel's value, as read in Identify, to its 1-based channel number.
        /// GetCurrencyChannelValue returns 0 for values missing from the map, and the payout,
        /// routing and note-count methods treat 0 as an unsupported denomination.
        /// </summary>
        private Dictionary<int, int> m_denomChanels;
        /// <summary>
        /// Protocol version byte read by Identify. Poll uses it to decide whether escrow and
        /// stacked events carry a block of value entries (above 8) or a single channel byte.
        /// </summary>
        private byte protocol;
        /// <summary>
        /// Set by StackBill and cleared when Poll sees a note in escrow. While it is set, HoldBill
        /// returns at once, so a hold request cannot be sent after a stack has been asked for.
        /// </summary>
        private bool _stackRequested;

        /// <summary>
        /// Identify rejects any unit whose type byte is not in this array. Type 0x12 also selects
        /// the longer initialization path in Reset and fixes PayoutChannels at 4.
        /// </summary>
        private readonly byte[] _payoutUnitTypes = new byte[]
        {
            0x06,
            0x12
        };

        protected string PartNum { get; set; }
        protected string SerialNum { get; set; }
        protected int MaxTabSize { get; set; }
        protected int BoundRate { get; set; }

        /// <summary>
        /// Decimal text of the protocol byte, e.g. "9" for version 9.
        /// </summary>
        protected string Protocol => protocol.ToString();

        /// <summary>
        /// Counts down the poll-thread iterations in which the state repeats or stays in ESCROW.
        /// Each iteration waits at least 300 ms, so 100 gives at least about 30 seconds before
        /// NeedToSendPoll is forced back on. HoldBill and each iteration that reaches the state
        /// update set it back to 100.
        /// </summary>
        private int IdlingTime = 100;

        /// <summary>
        /// States that PollThreadProc reports again even when they repeat with equal data, so two
        /// transfers to the stacker in a row are not merged into one event.
        /// </summary>
        private ValidatorState[] AllowMultiStates =
        {
            ValidatorState.NOTE_TRANSFERED_TO_STACKER
        };

        /// <summary>
        /// Starts with encryption off, a multiplier of 1, zero channels and an unknown unit type.
        /// The real values come from NegotiateKeys and Identify during Detect. Dispose sets the
        /// same fields back to these values.
        /// </summary>
        public PayoutValidator()
        {
            eSSP = new SSPComms();
            keys = new SSP_KEYS();
            sspKey = new SSP_FULL_KEY();
            info = new SSP_COMMAND_INFO();
            BoundRate = 9600;
            cmd = new SSP_COMMAND
            {
                BaudRate = BoundRate,
                EncryptionStatus = false
            };
            m_NumberOfChannels = 0;
            m_ValueMultiplier = 1;
            m_UnitType = (char)0xFF;
            m_UnitDataList = new List<BillInfo>();
            m_denomChanels = new Dictionary<int, int>();
            // Events are posted through m_AsyncOperation by default rather than raised on the poll
            // thread.
            m_CallEventsAsync = true;
            m_PollThread = null;
        }

        public override Interfaces.CashValidator.Enums.ValidatorState CurrentState => _mValidatorCurState;

        /// <summary>
        /// Derived from MaxTabSize, so it is -1 while MaxTabSize keeps its default of 0.
        /// </summary>
        public override int MaxBillIndex => MaxTabSize - 1;

        /// <summary>
        /// Exposes the transport object. Replacing it changes what SendCommand, NegotiateKeys and
        /// OpenComPort talk through, but it does not carry over keys already negotiated on the old
        /// object.
        /// </summary>
        public SSPComms SSPComms
        {
            get { return eSSP; }
            set { eSSP = value; }
        }

        public SSP_COMMAND_INFO InfoStructure
        {
            get { return info; }
            set { info = value; }
        }

        public string Firmware => firmware;

        /// <summary>
        /// Maps the raw type byte from Identify to a display name. PartNumber embeds this name, and
        /// any byte not listed, including the constructor's 0xFF, gives "Unknown Type".
        /// </summary>
        public string UnitType
        {
            get
            {
                switch (m_UnitType)
                {
                    case (char)0x00:
                        return "Validator";

                    case (char)0x03:
                        return "SMART Hopper";

                    case (char)0x06:
                        return "SMART Payout";

                    case (char)0x07:
                        return "NV11";

                    case (char)0x12:
                        return "NV4000";

                    default:
                        return "Unknown Type";
                }
            }
        }

        public int NumberOfChannels
        {
            get { return m_NumberOfChannels; }
            set { m_NumberOfChannels = value; }
        }

        public int NumberOfNotesStacked
        {
            get { return m_NumStackedNotes; }
            set { m_NumStackedNotes = value; }
        }

        public int Multiplier
        {
            get { return m_ValueMultiplier; }
            set { m_ValueMultiplier = value; }
        }

        /// <summary>
        /// Combines unit name and firmware, e.g. "ITL SMART Payout, Firmware: 01.23" once Identify
        /// has run.
        /// </summary>
        public override string PartNumber => $"ITL {UnitType}, Firmware: {Firmware}";
        public override string SerialNumber => SerialNum;

        /// <summary>
        /// Returns a new zero-filled 14-byte array on each read.
        /// </summary>
        public override byte[] AssetNumber => new byte[14];

        public override bool IsOpen => m_ComPort?.IsOpen ?? false;

        public override Interfaces.CashValidator.Enums.Validators ValidatorType => Interfaces.CashValidator.Enums.Validators.SMARTPAYOUT;

        public override string PortName
        {
            // While the port is open, returns the name it was opened with, which Detect may have
            // found by scanning. Otherwise returns the configured m_PortName, where "-1" or empty
            // means scan all ports.
            get { return m_ComPort?.IsOpen ?? false ? m_ComPort.PortName : m_PortName; }
            set { m_PortName = value; }
        }

        public override bool IsPayout => true;

        /// <summary>
        /// A type 0x12 unit reports 4 payout channels regardless of how many currency channels
        /// Identify found; other units report their channel count.
        /// </summary>
        public override int PayoutChannels => m_UnitType == (char)0x12 ? 4 : NumberOfChannels;

        #region Metrhods

        /// <summary>
        /// Send sync.
        /// </summary>
        public bool SendSync()
        {
            // Sends the one-byte command 0x11. It returns false only when SendCommand fails
            // quietly; a listed error response makes CheckGenericResponses throw, and any other
            // non-success code is ignored, so true is still returned. Reset's retry loops use the
            // result to decide whether the link works.
            lock (locker)
            {
                cmd.CommandData[0] = 0x11;
                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd))
                    return false;

                this.CheckGenericResponses(cmd.ResponseData);
            }

            return true;
        }

        /// <summary>
        /// Set inhibits.
        /// </summary>
        public void SetInhibits()
        {
            lock (locker)
            {
                // Builds its own SSP_COMMAND instead of using the shared cmd. It therefore carries
                // only the baud rate and port name set here, and none of the key state
                // NegotiateKeys stored on cmd.
                var cmd = new SSP_COMMAND
                {
                    BaudRate = BoundRate,
                    ComPort = PortName
                };
                // Command 0x02 with two 0xFF data bytes, three bytes in all. Setup sends it after
                // Identify, and OnInitializing sends it again whenever the device reports
                // initialization.
                cmd.CommandData[0] = 0x02;
                cmd.CommandData[1] = 0xff;
                cmd.CommandData[2] = 0xff;
                cmd.CommandDataLength = 3;

                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
            }
        }

        public void EnableHighProEvents()
        {
            // Sends command 0x19 with no payload and checks the response code. A listed error
            // response throws through CheckGenericResponses.
            lock (locker)
            {
                cmd.CommandData[0] = 0x19;
                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Disable validator from receiving notes.
        /// </summary>
        public override void Disable()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x09;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
                // DROP_CASSETTE_FULL is kept as the cached state so that disabling does not hide a
                // full cassette. The same rule holds in Enable.
                if (_mValidatorCurState != ValidatorState.DROP_CASSETTE_FULL)
                    _mValidatorCurState = ValidatorState.DISABLED;
            }
        }

        /// <summary>
        /// Enable validator to recieve notes.
        /// </summary>
        public override void Enable(bool bEscrow)
        {
            lock (locker)
            {
                // bEscrow is not used. The command byte is the same 0x0A that StackBill sends.
                cmd.CommandData[0] = 0x0A;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
                if (_mValidatorCurState != ValidatorState.DROP_CASSETTE_FULL)
                    _mValidatorCurState = ValidatorState.IDLING;
            }
        }

        /// <summary>
        /// Find the unit and initiate protocol, syncronise encryption, enable the unit for operation. Called after connection.
        /// </summary>
        public override void Reset()
        {
            lock (locker)
            {
                // The result of this first sync is ignored; only the retry loops below decide
                // whether the link comes up.
                SendSync();
                // Sends 0x01 over the current link before either loop reopens the port.
                cmd.CommandData[0] = 0x01;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);

                var count = 0;

                // A type 0x12 unit, which UnitType names NV4000, gets a slower loop that also
                // enables payout and reads levels and routing. Other types only reopen the port,
                // sync and negotiate keys.
                if (m_UnitType == (char)0x12)
                {
                    var portOpened = false;
                    var paramsInited = false;
                    // Runs until both the link (open, sync and keys) and the payout parameters
                    // succeed. Once portOpened is true it is never retried, so later attempts
                    // repeat only the parameter step.
                    while (!portOpened || !paramsInited)
                    {
                        if (!portOpened)
                        {
                            // OpenComPort closes the current port first, so each attempt starts
                            // from a fresh connection.
                            OpenComPort(PortName, BoundRate);

                            Thread.Sleep(5 * 1000);
                            portOpened = SendSync();
                            if (portOpened)
                                portOpened = NegotiateKeys();
                        }

                        if (portOpened)
                        {
                            try
                            {
                                // Any exception from these three calls, such as a listed error
                                // response rejected by CheckGenericResponses, marks the attempt
                                // failed and causes another 5-second wait.
                                EnablePayout();
                                GetAllLevelsNote();
                                // GetRouting returns false without sending when 100 is not a known
                                // channel value. Its result is not checked, so only an exception
                                // can fail this step.
                                GetRouting(100);
                                paramsInited = true;
                            }
                            catch
                            {
                                Thread.Sleep(5 * 1000);
                            }
                        }
                        // The counter rises once per attempt. After the 13th failed attempt (13 >
                        // 12), Reset returns without running Setup or raising the reset event; the
                        // sleeps alone add up to at least 13 × 5 seconds.
                        count++;
                        if (count > 12)
                            return;
                    }
                }
                else
                {
                    // Each attempt reopens the port, waits 1 second and syncs, and NegotiateKeys
                    // runs only after a successful sync. After 23 attempts (23 > 22) Reset returns
                    // without running Setup or raising the event.
                    var initiated = false;
                    while (!initiated)
                    {
                        OpenComPort(PortName, BoundRate);
                        Thread.Sleep(1000);
                        initiated = SendSync();

                        if (initiated)
                            initiated = NegotiateKeys();

                        count++;
                        if (count > 22)
                            return;
                    }
                    // Extra 1-second pause after a successful negotiation, before Setup sends its
                    // commands.
                    Thread.Sleep(1000);
                }

                // Setup runs while locker is still held. Its false return on a failed Identify is
                // not checked here.
                Setup();
            }

            // Raised outside the lock, and only on success, because both loops return earlier once
            // their retries run out.
            CallOnReseted();
        }

        private void CallOnReseted()
        {
            // Posts OnReseted through m_AsyncOperation when events are asynchronous and calls it
            // on the current thread otherwise. PollThreadProc uses the same pattern for every
            // event it raises.
            if (m_CallEventsAsync)
                m_AsyncOperation.Post(m_OnResetedCallback, null);
            else
                OnReseted();
        }

        /// <summary>
        /// Hold note in escrow and transfer to stacker.
        /// </summary>
        public override void StackBill()
        {
            lock (locker)
            {
                // The flag is set before the send, so a HoldBill that arrives later under the lock
                // returns without sending its hold. Poll clears the flag when it reports the note
                // in escrow.
                _stackRequested = true;

                // Same command byte as Enable.
                cmd.CommandData[0] = 0x0A;
                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Reject note in escrow.
        /// </summary>
        public override void ReturnBill()
        {
            lock (locker)
            {
                // Command 0x08 with no payload, followed by the usual response check.
                cmd.CommandData[0] = 0x08;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Hold note in escrow.
        /// </summary>
        public override void HoldBill()
        {
            lock (locker)
            {
                // A pending stack request wins over a hold: nothing is sent and IdlingTime is left
                // unchanged.
                if (_stackRequested)
                    return;

                // Restarts the poll pause countdown. SendCommand clears NeedToSendPoll for this
                // 0x18 command, so Poll stops sending until IdlingTime reaches zero or another
                // command is sent.
                IdlingTime = 100;

                cmd.CommandData[0] = 0x18;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                    return;

                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Set protocol version to higher version.
        /// </summary>
        public void SetProtocolVersion(byte pVersion)
        {
            lock (locker)
            {
                // Two bytes: 0x06 and the requested version.
                cmd.CommandData[0] = 0x06;
                cmd.CommandData[1] = pVersion;
                cmd.CommandDataLength = 2;

                // The send result is not checked. A listed error response makes
                // CheckGenericResponses throw, and FindMaxProtocolVersion uses that exception to
                // find the highest version the device accepts.
                SendCommand(cmd);
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        public byte QueryRejection()
        {
            // Does not take locker itself; Poll calls it while already holding the lock. It
            // returns response byte 1 only when the code is accepted, returns 0 on a quiet send
            // failure or an unlisted code, and throws on a listed error.
            cmd.CommandData[0] = 0x17;
            cmd.CommandDataLength = 1;
            if (SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData))
                return cmd.ResponseData[1];

            return 0x00;
        }

        /// <summary>
        /// Negotiate encryption key for communcation.
        /// </summary>
        public bool NegotiateKeys()
        {
            lock (locker)
            {
                // Starts with 0x11, the same command SendSync sends, before asking the library to
                // prepare host key values.
                cmd.CommandData[0] = 0x11;
                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd))
                    return false;

                // Fills the values in keys that the next three commands send. These must exist
                // before the generator, modulus and intermediate key are written out.
                eSSP.InitiateSSPHostKeys(keys, cmd);

                //Send Generator
                cmd.CommandData[0] = 0x4A;
                // Each of the three commands is 9 bytes: the command byte, then a 64-bit value
                // least significant byte first. For example, 0x0102 goes out as 02 01 00 00 00 00
                // 00 00.
                cmd.CommandDataLength = 1 + 8;

                for (var i = 0; i < 8; i++)
                    cmd.CommandData[i + 1] = (byte)(keys.Generator >> (8 * i));
                if (!SendCommand(cmd))
                    return false;

                //Send Modulus
                cmd.CommandData[0] = 0x4B;
                cmd.CommandDataLength = 1 + 8;

                for (var i = 0; i < 8; i++)
                    cmd.CommandData[i + 1] = (byte)(keys.Modulus >> (8 * i));
                if (!SendCommand(cmd))
                    return false;

                //Send Key Exchange
                cmd.CommandData[0] = 0x4C;
                cmd.CommandDataLength = 1 + 8;

                for (var i = 0; i < 8; i++)
                    cmd.CommandData[i + 1] = (byte)(keys.HostInter >> (8 * i));
                if (!SendCommand(cmd))
                    return false;

                //Slave recieved host intermediate key and generated slave intermediate key
                keys.SlaveInterKey = 0;

                // The reply to the last command carries the device's intermediate key in bytes 1
                // to 8, least significant first. It is rebuilt into SlaveInterKey, from which the
                // library computes the shared host key.
                for (var i = 0; i < 8; i++)
                    keys.SlaveInterKey += (ulong)cmd.ResponseData[1 + i] << (8 * (i));

                // Computes keys.KeyHost from the exchanged values; it becomes the variable part of
                // the command key below.
                eSSP.CreateSSPHostEncryptionKey(keys);

                // The command key becomes the constant fixed part plus the negotiated variable
                // part. Later commands that set EncryptionStatus use this key. NegotiateKeys
                // returns false at the first failed send, and no response code is checked with
                // CheckGenericResponses here.
                cmd.Key.FixedKey = 0x0123456701234567UL;
                cmd.Key.VariableKey = keys.KeyHost;
            }

            return true;
        }

        /// <summary>
        /// Find the unit and initiate protocol, syncronise encryption, enable the unit for operation. Called after connection.
        /// </summary>
        public override bool Identify()
        {
            // Command 0x05. The offsets below expect a reply with byte 0 as the response code,
            // byte 1 as the unit type, bytes 2 to 5 as firmware characters and byte 12 as the
            // channel count n, followed by blocks whose size depends on n.
            cmd.CommandData[0] = 0x05;
            cmd.CommandDataLength = 1;
            if (!SendCommand(cmd))
                return false;

            var responseIndex = 1;

            var unitType = cmd.ResponseData[responseIndex++];
            // Units whose type byte is not in _payoutUnitTypes fail identification before any
            // state is changed.
            if (!_payoutUnitTypes.Contains(unitType))
                return false;

            m_UnitType = (char)unitType;
            firmware = string.Empty;

            // Builds the firmware as two characters, a dot and two characters; bytes
            // '0','1','2','3' give "01.23". A control character or DEL aborts Identify with false.
            for (; responseIndex <= 5; responseIndex++)
            {
                var c = (char)cmd.ResponseData[responseIndex];

                if (c < 0x20 || c == 0x7F)
                    return false;

                firmware += c.ToString();

                if (responseIndex == 3)
                    firmware += ".";
            }

            responseIndex = 12;

            var currenyChannels = cmd.ResponseData[responseIndex++];
            m_NumberOfChannels = currenyChannels;
            // Zero channels fails Identify, but m_NumberOfChannels has already been stored as 0.
            if (currenyChannels == 0)
                return false;

            // The multiplier is three bytes starting at 13+2n, most significant first. With n = 7
            // they are bytes 27, 28 and 29, and byte 27 is shifted left by 16.
            responseIndex = 13 + (m_NumberOfChannels * 2);

            m_ValueMultiplier = cmd.ResponseData[responseIndex + 2];
            m_ValueMultiplier += cmd.ResponseData[responseIndex + 1] << 8;
            m_ValueMultiplier += cmd.ResponseData[responseIndex] << 16;

            // The protocol byte sits at 16+2n, which is byte 30 for n = 7.
            responseIndex = 16 + (m_NumberOfChannels * 2);

            protocol = cmd.ResponseData[responseIndex++];

            // Channel values start at 17+5n and take 4 bytes each up to 17+9n. For n = 7 that is
            // bytes 52 to 79, giving exactly seven values.
            responseIndex = 17 + (m_NumberOfChannels * 5);
            //channel data start at 17 (skip UnitType, Firmware, Country amount, value multiplier, protocol version, unit data)
            //header 1 byte, currency 3 bytes, denomination 4 bytes
            //(17+(number of currency channels*5)) + (number of currency channels*4)
            var channel_data = 17 + (m_NumberOfChannels * 9);
            var tempChan = 0;
            var channelIndex = 0;
            var channel_value = new int[m_NumberOfChannels];
            while (responseIndex < channel_data)
            {
                tempChan = CHelpers.ConvertBytesToInt32(cmd.ResponseData, responseIndex);
                channel_value[channelIndex] = tempChan;

                responseIndex += 4;
                channelIndex++;
            }

            // The bill list is rebuilt on each Identify. Every channel is marked enabled and UAH,
            // and each value is mapped to channel i+1 in m_denomChanels, the lookup Poll and the
            // payout methods use.
            m_UnitDataList.Clear();
            for (byte i = 0; i < m_NumberOfChannels; i++)
            {
                m_UnitDataList.Add(new BillInfo
                {
                    BEnabled = true,
                    ValidatorCurrency = ValidatorCurrency.UAH,
                    UlDenomination = (ulong)(channel_value[i])
                });
                m_denomChanels.AddWithReplace(channel_value[i], i + 1);
            }

            // Refreshes SerialNum as a side effect. A blank serial does not fail identification.
            GetSerialNumber();

            return true;
        }

        /// <summary>
        /// Retrieve serial number of validator.
        /// </summary>
        public string GetSerialNumber()
        {
            cmd.CommandData[0] = 0x0C;
            cmd.CommandDataLength = 1;
            if (!SendCommand(cmd))
                return string.Empty;

            // Reads four bytes from offset 1 through CHelpers. A zero serial is stored and
            // returned as an empty string.
            var serial_number = CHelpers.ConvertByteArrayToUInt32(cmd.ResponseData, 1);
            SerialNum = serial_number > 0 ? serial_number.ToString() : string.Empty;

            return SerialNum;
        }

        private int GetCurrencyChannelValue(int denom)
        {
            // TryGetValue leaves value at 0 for unknown denominations. Because channel numbers
            // start at 1, a 0 result can only mean the value is not a channel.
            m_denomChanels.TryGetValue(denom, out var value);

            return value;
        }

        private bool CheckGenericResponses(byte[] ResponseData)
        {
            // Returns true only for 0xF0. Each listed error code is logged and thrown as
            // ValidatorException(UnknownException). Any other code returns false, so callers that
            // ignore the result carry on.
            if (ResponseData[0] == 0xF0)
                return true;

            switch (ResponseData[0])
            {
                case 0xF5:
                    // For 0xF5, a second byte of 0x03 is logged as busy with the cached state, and
                    // any other second byte is logged in hex.
                    if (ResponseData[1] == 0x03)
                        log.Error($"Validator has responded with \"Busy\", command cannot be processed at this time CurrentState:{CurrentState}.");
                    else
                        log.ErrorFormat("Command response is CANNOT PROCESS COMMAND, error code - 0x{0}", BitConverter.ToString(ResponseData, 1, 1));
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);

                case 0xF8:
                    log.Error("Command response is FAIL");
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);

                case 0xFA:
                    log.Error("Command response is KEY NOT SET, Validator requires encryption on this command or there is a problem with the encryption on this request");
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);

                case 0xF4:
                    log.Error("Command response is PARAM OUT OF RANGE");
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);

                case 0xF6:
                    log.Error("Command response is SOFTWARE ERROR");
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);

                case 0xF2:
                    log.Error("Command response is UNKNOWN");
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);

                case 0xF3:
                    log.Error("Command response is WRONG PARAMETERS");
                    throw new ValidatorException(ValidatorStatusCode.UnknownException);
            }

            return false;
        }

        /// <summary>
        /// Send a command to the validator.
        /// </summary>
        public bool SendCommand(SSP_COMMAND cmd)
        {
            lock (locker)
            {
                // Pauses 1 ms before every send, while holding locker.
                Thread.Sleep(1);
                // Every command except 0x18 re-enables polling, so any other call made while a
                // note is held lets Poll resume.
                NeedToSendPoll = cmd.CommandData[0] != 0x18;

                // On a failed send, commands listed in PayoutCommands.NotLogErrorCmds return false
                // quietly, and all others log the port status and throw PortError. The "if
                // (!SendCommand) return" branches in callers are therefore only reached for the
                // listed commands.
                if (!eSSP.SSPSendCommand(cmd, info))
                {
                    // EncryptionStatus is cleared after every send, whether it failed or
                    // succeeded. Each encrypted command must set it again just before sending, as
                    // the payout methods do.
                    cmd.EncryptionStatus = false;
                    if (!PayoutCommands.NotLogErrorCmds.Contains(cmd.CommandData[0]))
                    {
                        log.ErrorFormat("Sending command failed Port status: {0}", cmd.ResponseStatus);
                        throw new ValidatorException(ValidatorStatusCode.PortError);
                    }

                    return false;
                }

                cmd.EncryptionStatus = false;
            }

            return true;
        }

        /// <summary>
        /// Open and detect the validator.
        /// </summary>
        public override void Open()
        {
            // An already open port means Detect has run, so nothing is repeated.
            if (IsOpen)
                return;

            // Detect throws NotFound when no unit answers; in that case no poll thread is started.
            Detect();
            // The thread runs PollThreadProc until Dispose signals m_ExitEvent and joins it.
            m_PollThread = new Thread(PollThreadProc) { Name = "SmartPayoutValidator" };
            m_PollThread.SetApartmentState(ApartmentState.STA);
            m_PollThread.Start();
        }

        public override bool IsBillSupported(int index)
        {
            // Takes a zero-based index, unlike GetBillInfo(int), which takes a 1-based channel
            // number.
            return index >= 0 && index < m_UnitDataList.Count;
        }

        public override BillInfo GetBillInfo(int index)
        {
            // index is a 1-based channel number, as carried in ESCROW and STACKED poll data.
            // Channel 3 maps to m_UnitDataList[2], and channel 0 or a channel past the list gives
            // null.
            index--;
            return index >= m_UnitDataList.Count || index < 0 ? null : m_UnitDataList[index];
        }

        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // A zero denomination gives an empty BillInfo rather than null. Otherwise it returns
            // the first channel with that exact value, or null; the currency argument is not used.
            return ulDenom < 0x01
                ? new BillInfo()
                : m_UnitDataList.FirstOrDefault(d => d.UlDenomination == ulDenom);
        }

        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            // No reject-code text is provided by this class.
            return null;
        }

        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            return null;
        }

        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // Zero gives -1 directly. Otherwise FindIndex returns the zero-based position, or -1
            // when no channel has that value.
            return ulDenom < 0x01
                ? -1
                : m_UnitDataList.FindIndex(o => o.UlDenomination == ulDenom);
        }

        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            // The country code is ignored; the result is UAH for every input.
            return ValidatorCurrency.UAH;
        }

        /// <summary>
        /// The byte-based overload does nothing; PollThreadProc uses the list overload below.
        /// </summary>
        public override void Poll(ref ValidatorState validatorState, ref byte data) { }

        public override void Poll(ref ValidatorState validatorState, ref object data, ref List<PollResponse> states)
        {
            lock (locker)
            {
                // A null list is replaced so that the cases below can add to it.
                states = states ?? new List<PollResponse>();

                validatorState = CurrentState;

                // With polling paused, nothing is sent and the caller gets CurrentState with no
                // entries. PollThreadProc treats that as a repeat of its last state and raises no
                // event.
                if (!NeedToSendPoll)
                    return;

                cmd.CommandData[0] = 0x07;
                cmd.CommandDataLength = 1;

                // A quiet send failure reports UNKNOWN and throws PortError. PollThreadProc counts
                // this as a failed poll.
                if (!SendCommand(cmd))
                {
                    validatorState = ValidatorState.UNKNOWN;
                    throw new ValidatorException(ValidatorStatusCode.PortError);
                }

                // Byte 0 is the generic response code, so events are read from byte 1. Cases that
                // carry data advance i to the last byte of their payload, so the loop's i++ lands
                // on the next event code.
                for (byte i = 1; i < cmd.ResponseDataLength; i++)
                {
                    int denom;
                    byte note = cmd.ResponseData[i];
                    switch (note)
                    {
                        // Codes listed here add no entry and consume no payload bytes.
                        case 0xB2:
                        case 0xB5:
                        case 0xB6:
                        case 0xB7:
                        case 0xB8:
                        case 0xB9:
                        case 0xBA:
                        case 0xBB:
                        case 0xBC:
                        case 0xBD:
                        case 0xBE:
                        case 0xBF:
                        case 0xC0:
                        case 0xC1:
                        case 0xC4:
                        case 0xC5:
                        case 0xC6:
                        case 0xC7:
                        case 0xC8:
                        case 0xCF:
                        case 0xD0:
                        case 0xD1:
                        case 0xD3:
                        case 0xD4:
                        case 0xDE:
                        case 0xDF:
                        case 0xE5:
                        case 0xEB:
                        case 0xF0:
                            continue;
                        case 0xF1:
                            states.Add(new PollResponse(ValidatorState.INITIALIZE));
                            continue;
                        // A non-zero next byte means a note is in escrow: polling is paused and
                        // any pending stack request is cleared. A zero byte reports ACCEPTING, and
                        // that byte is then read as the next event code.
                        case 0xEF:
                            if (cmd.ResponseData[i + 1] > 0)
                            {
                                NeedToSendPoll = false;
                                _stackRequested = false;
                                denom = 0;
                                // Above protocol 8 the next byte is a count of 7-byte value and
                                // currency entries. The UAH value is mapped to its channel number,
                                // and 0 is used when it is not a channel. At protocol 8 or below
                                // the next byte is the channel number itself.
                                if (protocol > 8)
                                {
                                    GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom);
                                    denom = GetCurrencyChannelValue(denom);
                                    // Skips the count byte plus its entries. One entry moves i
                                    // forward by 1×7+1 = 8, leaving it on the last payload byte.
                                    i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                                }
                                else
                                {
                                    denom = cmd.ResponseData[i + 1];
                                    i++;
                                }

                                states.Add(new PollResponse(ValidatorState.ESCROW, denom));
                            }
                            else
                                states.Add(new PollResponse(ValidatorState.ACCEPTING));
                            continue;
                        // Decoded exactly like escrow but reported as STACKED. A zero next byte
                        // adds nothing and is not skipped.
                        case 0xEE:
                            if (cmd.ResponseData[i + 1] <= 0)
                                continue;
                            denom = 0;
                            if (protocol > 8)
                            {
                                GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom);
                                denom = GetCurrencyChannelValue(denom);
                                i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            }
                            else
                            {
                                denom = cmd.ResponseData[i + 1];
                                i++;
                            }

                            states.Add(new PollResponse(ValidatorState.STACKED, denom));
                            continue;
                        // A non-zero next byte reports UNSTACKING, and zero reports REJECTING with
                        // the reason from QueryRejection. Neither is added twice in a row, and the
                        // next byte is not skipped.
                        case 0xED:
                            if (cmd.ResponseData[i + 1] > 0)
                            {
                                if (states?.LastOrDefault()?.ValidatorState != ValidatorState.UNSTACKING)
                                    states.Add(new PollResponse(ValidatorState.UNSTACKING));
                            }
                            else
                            {
                                if (states?.LastOrDefault()?.ValidatorState != ValidatorState.REJECTING)
                                    states.Add(new PollResponse(ValidatorState.REJECTING, QueryRejection()));
                            }

                            continue;
                        case 0xEC:
                            states.Add(new PollResponse(ValidatorState.RETURNED));
                            continue;
                        case 0xCC:
                            states.Add(new PollResponse(ValidatorState.STACKING));
                            continue;
                        case 0xEA:
                            states.Add(new PollResponse(ValidatorState.DROP_CASSETTE_JAMMED));
                            continue;
                        case 0xE9:
                            states.Add(new PollResponse(ValidatorState.VALIDATOR_JAMMED));
                            continue;
                        // DISABLED counts only when it is the first event in the reply.
                        case 0xE8:
                            if (i != 1)
                                continue;
                            states.Add(new PollResponse(ValidatorState.DISABLED));
                            continue;
                        case 0xE6:
                            states.Add(new PollResponse(ValidatorState.CHEATED));
                            // Adds CHEATED and skips a count byte plus count 7-byte entries
                            // without reading them.
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xE7:
                            states.Add(new PollResponse(ValidatorState.DROP_CASSETTE_FULL));
                            continue;
                        case 0xE1:
                            // RETURNED carries the following byte as its data, which is then
                            // skipped.
                            states.Add(new PollResponse(ValidatorState.RETURNED, cmd.ResponseData[i + 1]));
                            i++;
                            continue;
                        case 0xE2:
                            // STACKED is added only for a non-zero following byte, but that byte
                            // is skipped either way.
                            if (cmd.ResponseData[i + 1] > 0)
                                states.Add(new PollResponse(ValidatorState.STACKED, cmd.ResponseData[i + 1]));
                            i++;
                            continue;
                        case 0xE3:
                            states.Add(new PollResponse(ValidatorState.DROP_CASSETTE_OUT_OF_POSITION));
                            continue;
                        case 0xE4:
                            states.Add(new PollResponse(ValidatorState.INITIALIZE));
                            continue;
                        // Value-block events read a count byte and 7-byte entries through
                        // GetDispensingDenom. Only the UAH value, in whole units, becomes the
                        // data, and an entry is added only when a UAH value is present. The block
                        // is skipped regardless.
                        case 0xDA:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.DISPENSING_2, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xD2:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.DISPENSING, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xD7:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.FLOATING, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xD8:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.FLOATED, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xD5:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.HOPPER_JAMMED, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xD6:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.PAYOUT_HALTED, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xD9:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.TIMEOUT, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xDC:
                            // Halt and incomplete-float events use 11-byte entries parsed by
                            // GetIncomplete. An entry is added only when at least one was parsed,
                            // and the block is skipped by count×11+1 either way.
                            var incompleteDenoms = GetIncomplete(cmd, i + 1);
                            if (incompleteDenoms.Any())
                                states.Add(new PollResponse(ValidatorState.HALTED, incompleteDenoms));
                            i += (byte)((cmd.ResponseData[i + 1] * 11) + 1);
                            continue;
                        case 0xDD:
                            var incompletesFloat = GetIncomplete(cmd, i + 1);
                            if (incompletesFloat.Any())
                                states.Add(new PollResponse(ValidatorState.INCOMPLETE_FLOAT, incompletesFloat));
                            i += (byte)((cmd.ResponseData[i + 1] * 11) + 1);
                            continue;
                        case 0xC2:
                            states.Add(new PollResponse(ValidatorState.EMPTYING));
                            continue;
                        case 0xC3:
                            states.Add(new PollResponse(ValidatorState.EMPTIED));
                            continue;
                        case 0xB3:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.SMART_EMPTYING, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xB4:
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.SMART_EMPTIED, denom));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 1);
                            continue;
                        case 0xDB:
                            states.Add(new PollResponse(ValidatorState.NOTE_STORED));
                            continue;
                        case 0xE0:
                            states.Add(new PollResponse(ValidatorState.NOTE_PATH_OPENED));
                            continue;
                        case 0x83:
                            // The failure code is the following byte, which is then skipped.
                            states.Add(new PollResponse(ValidatorState.GENERIC_FAILURE, cmd.ResponseData[i + 1]));
                            i++;
                            continue;
                        case 0xCE:
                            // Fixed layout: a 4-byte value in hundredths, then 3 ASCII currency
                            // bytes, so i skips 7. For example, 5000 becomes 50.
                            var bezelValue = (ulong)CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100;
                            ValidatorCurrency bezelCurrency;
                            EnumHelper.TryParseEnum(CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, (i + 5), 3), out bezelCurrency);
                            states.Add(new PollResponse(ValidatorState.NOTE_HELD_IN_BEZEL, new NoteHeldInBezelEventArgs(bezelValue, bezelCurrency)));
                            i += 7;
                            continue;
                        case 0xC9:
                            // Same 7-byte layout as the bezel event. The args built here are what
                            // the NOTE_TRANSFERED_TO_STACKER handler passes on.
                            var transferValue = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100;
                            ValidatorCurrency transferCurrency;
                            EnumHelper.TryParseEnum(CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, (i + 5), 3), out transferCurrency);
                            states.Add(new PollResponse(ValidatorState.NOTE_TRANSFERED_TO_STACKER, new BillTransferedToStackerEventArgs(transferValue, transferCurrency, default(BillType))));
                            i += 7;
                            continue;
                        case 0xB0:
                            // JAM_RECOVERY consumes one following byte without reading it.
                            states.Add(new PollResponse(ValidatorState.JAM_RECOVERY));
                            i++;
                            continue;
                        case 0xB1:
                            // The block is a count byte and 7-byte entries, followed by one error
                            // code byte at i+2+count×7. That is why the skip is count×7+2; for one
                            // entry the code is at i+9 and i advances by 9.
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.UAH.ToString(), out denom))
                                states.Add(new PollResponse(ValidatorState.ERROR_DURING_PAYOUT,
                                    new ErrorDuringPayoutEventArgs((ulong)denom, ValidatorCurrency.UAH,
                                        (ErrorDuringPayoutCodes)
                                        cmd.ResponseData[((cmd.ResponseData[i + 1] * 7) + (i + 2))])));
                            i += (byte)((cmd.ResponseData[i + 1] * 7) + 2);
                            continue;
                        case 0xCB:
                            // Reset-time events carry a fixed 7-byte block. The value divided by
                            // 100 is turned into its channel number, or 0 when unknown, and
                            // becomes the entry's data.
                            denom = GetCurrencyChannelValue(CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100);
                            states.Add(new PollResponse(ValidatorState.NOTE_INTO_STORE_AT_RESET, denom));
                            i += 7;
                            continue;
                        case 0xCA:
                            denom = GetCurrencyChannelValue(CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100);
                            states.Add(new PollResponse(ValidatorState.NOTE_INTO_STACKER_AT_RESET, denom));
                            i += 7;
                            continue;
                        case 0xCD:
                            denom = GetCurrencyChannelValue(CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100);
                            states.Add(new PollResponse(ValidatorState.NOTE_DISPENSED_AT_RESET, denom));
                            i += 7;
                            continue;
                        default:
                            continue;
                    }
                }

                // The first decoded entry becomes the returned state and data. With no entries,
                // the cached CurrentState is returned and data is left as it was.
                var response = states.FirstOrDefault();
                if (response != null)
                {
                    validatorState = response.ValidatorState;
                    data = response.Data;
                    return;
                }

                validatorState = this.CurrentState;
            }
        }

        private Dictionary<string, int> GetDispensingDenom(SSP_COMMAND cmd, int startIndex)
        {
            var dict = new Dictionary<string, int>();

            // Reads a count byte at startIndex, then count 7-byte entries (a 4-byte value in
            // hundredths and 3 ASCII currency bytes). The first value per currency is kept; count
            // 2 with 2000 and 5000 in UAH gives {UAH: 20}. The dictionary is empty when count×7
            // reaches the buffer length.
            var response = cmd.ResponseData[startIndex] * 7;
            if (response >= cmd.ResponseData.Length)
                return dict;

            for (var i = startIndex + 1; i < startIndex + 1 + response; i += 7)
            {
                var currency = CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 4, 3);
                var denom = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i) / 100;

                if (!dict.ContainsKey(currency))
                    dict.Add(currency, denom);
            }

            return dict;
        }

        private List<IncompletePayout> GetIncomplete(SSP_COMMAND cmd, int startIndex)
        {
            var incopmletes = new List<IncompletePayout>();

            // Reads a count byte, then 11-byte entries: dispensed and requested values (4 bytes
            // each, in hundredths) and 3 currency letters. Enum.Parse throws for a name the enum
            // lacks, and that exception leaves Poll as a failed poll.
            var response = cmd.ResponseData[startIndex] * 11;

            for (var i = startIndex + 1; i < startIndex + 1 + response; i += 11)
            {
                incopmletes.Add(new IncompletePayout
                {
                    ValueDispensed = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i) / 100,
                    ValueRequested = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 4) / 100,
                    Currency = (ValidatorCurrency)Enum.Parse(typeof(ValidatorCurrency), CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 8, 3))
                });
            }

            return incopmletes;
        }

        private bool Setup()
        {
            // Order matters: the protocol is raised first, then Identify records the unit's
            // layout, and inhibits and display follow only if Identify succeeds.
            var protocol = FindMaxProtocolVersion();
            if (protocol >= 6)
                this.SetProtocolVersion(protocol);

            // A failed Identify stops before inhibits and display. Detect's scanning branch turns
            // this false into NotFound for that port.
            if (!this.Identify())
                return false;
            this.SetInhibits();
            this.DisplayOn();

            return true;
        }

        /// <summary>
        /// Find the maximum protocol version that id supported by the validator.
        /// </summary>
        private byte FindMaxProtocolVersion()
        {
            byte i = 0x06; // Min protocol version is 6
            byte currentVersion;

            while (true)
            {
                try
                {
                    // A rejected version throws out of SetProtocolVersion into the catch below.
                    this.SetProtocolVersion(i); // Set the protocol version

                    if (cmd.ResponseData[0] == 0xF8)
                    {
                        currentVersion = --i;
                        break;
                    }

                    i++; // Upgrade protocol version
                    if (i > 0x0c) // This software supports up to protocol 12
                    {
                        // If 12 was accepted, i becomes 13 and 12 is reported.
                        currentVersion = 0x0c;
                        break;
                    }
                }
                catch
                {
                    // A throw steps back to the last version that worked, but not below 6. If 6, 7
                    // and 8 are accepted and 9 throws, the result is 8; if 6 itself throws, the
                    // result is 6.
                    if (i > 0x06)
                    {
                        i--;
                    }

                    currentVersion = i;
                    break;
                }
            }

            return currentVersion;
        }

        public override void Detect()
        {
            // Holds the m_ComPort lock for the whole detection. OpenComPort takes the same lock
            // again on this thread.
            lock (m_ComPort)
            {
                ClosePort();

                // A port name of "-1" or empty means every available port is scanned.
                if (PortName.Equals("-1") || string.IsNullOrEmpty(PortName))
                {
                    foreach (var portName in SerialPortManager.AvaliablePorts)
                    {
                        // Ports that cannot be reserved are skipped.
                        if (!SerialPortManager.ReservePort(portName))
                            continue;

                        try
                        {
                            this.OpenComPort(portName, BoundRate);
                            // Stores the port name on the shared command as well as on the open
                            // connection.
                            cmd.ComPort = portName;
                            Thread.Sleep(1000);

                            // A port is accepted only when keys negotiate and Identify recognises
                            // a payout unit type. Reset and Setup then run, and a failed Setup
                            // throws NotFound, which the catch turns into closing and releasing
                            // this port before trying the next one.
                            if (this.NegotiateKeys() && this.Identify())
                            {
                                this.Reset();

                                if (!this.Setup())
                                    throw new ValidatorException(ValidatorStatusCode.NotFound);

                                // Remembers the port that was found, so later PortName reads and
                                // the poll thread's reconnects use it.
                                m_PortName = portName;

                                break;
                            }

                            // A port that did not answer as a payout unit is closed and released
                            // before the next one is tried.
                            ClosePort();
                            SerialPortManager.ReleasePort(portName);
                        }
                        catch
                        {
                            ClosePort();
                            SerialPortManager.ReleasePort(portName);
                        }
                    }
                }
                else
                {
                    try
                    {
                        // With an explicit port, the reservation result is not checked.
                        SerialPortManager.ReservePort(PortName);

                        this.OpenComPort(PortName, BoundRate);
                        cmd.ComPort = PortName;
                        Thread.Sleep(1000);

                        if (this.NegotiateKeys() && this.Identify())
                        {
                            this.Reset();
                            // Setup's result is not checked here; success is judged only by IsOpen
                            // below.
                            this.Setup();
                        }
                        else
                        {
                            ClosePort();
                            SerialPortManager.ReleasePort(PortName);
                        }
                    }
                    catch
                    {
                        ClosePort();
                        SerialPortManager.ReleasePort(PortName);
                    }
                }

                // The final check covers both branches: if no port is left open, Detect throws
                // NotFound.
                if (!IsOpen)
                    throw new ValidatorException(ValidatorStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Open com port.
        /// </summary>
        public bool OpenComPort(string portName, int boundRate)
        {
            lock (m_ComPort)
            {
                // Closes any open port first. The new port comes back through m_ComPort, and false
                // is returned when the library cannot open it.
                ClosePort();

                if (!eSSP.OpenSSPComPort(portName, boundRate, out m_ComPort))
                    return false;

                return true;
            }
        }

        // Закрывает соединение с купюроприемником
        public override void Dispose()
        {
            if (m_PollThread != null)
            {
                // The poll thread is signalled and joined whenever it was started. The event
                // is reset afterwards so that a later Open can start a new thread.
                m_ExitEvent.Set();
                m_PollThread.Join();
                m_ExitEvent.Reset();
            }

            // The port is closed and released before the SSP objects are recreated, so a later
            // Open starts from constructed state with new keys.
            ClosePort();
            SerialPortManager.ReleasePort(PortName);

            eSSP = new SSPComms();
            keys = new SSP_KEYS();
            sspKey = new SSP_FULL_KEY();
            info = new SSP_COMMAND_INFO();
            BoundRate = 9600;
            cmd = new SSP_COMMAND
            {
                BaudRate = BoundRate,
                EncryptionStatus = false
            };
            m_NumberOfChannels = 0;
            m_ValueMultiplier = 1;
            m_UnitType = (char)0xFF;
            m_UnitDataList = new List<BillInfo>();
            m_CallEventsAsync = true;
            m_PollThread = null;
        }

        public override void OnInitializing()
        {
            // Inhibits are re-sent whenever the device reports initialization, before the base
            // handler runs.
            SetInhibits();
            base.OnInitializing();
        }

        public override void InitializeBillTable()
        {
        }

        public override void UpdateBillTable()
        {
        }

        public override string GetDatasetVersion()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x21;
                cmd.CommandDataLength = 1;

                // The response bytes after the code are read as ASCII text. The result is empty
                // when the send fails quietly or the code is not the accepted one.
                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData) ? CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, 1, cmd.ResponseDataLength - 1) : string.Empty;
            }
        }

        /// <summary>
        /// Use a payout unit like a hopper.
        /// </summary>
        public override bool EnablePayout()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x5C;
                cmd.CommandDataLength = 1;
                // Sent encrypted with the key from NegotiateKeys. SendCommand clears the flag
                // afterwards.
                cmd.EncryptionStatus = true;

                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Don't use a payout unit like a hopper.
        /// </summary>
        public override bool DisablePayout()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x5B;
                cmd.CommandDataLength = 1;
                // Encrypted, like EnablePayout; true only when the response code is the accepted
                // one.
                cmd.EncryptionStatus = true;

                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Turn the LED display attached to the device on.
        /// </summary>
        public override void DisplayOn()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x03;
                cmd.CommandDataLength = 1;
                // Command 0x03; the response is checked only when the send went through.
                if (SendCommand(cmd))
                {
                    CheckGenericResponses(cmd.ResponseData);
                }
            }
        }

        /// <summary>
        /// Turn LED display off
        /// </summary>
        public override void DisplayOff()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x04;
                cmd.CommandDataLength = 1;
                // Command 0x04, checked the same way as DisplayOn.
                if (SendCommand(cmd))
                {
                    CheckGenericResponses(cmd.ResponseData);
                }
            }
        }

        public override void ConfigureBezel(byte red, byte green, byte blue, bool set = false)
        {
            // Does not take locker itself and does not check the response. The payload is three
            // colour bytes and a 0/1 flag, 5 bytes in all.
            cmd.CommandData[0] = 0x54;
            cmd.CommandData[1] = red;
            cmd.CommandData[2] = green;
            cmd.CommandData[3] = blue;
            cmd.CommandData[4] = set ? (byte)0x01 : (byte)0x00;
            cmd.CommandDataLength = 5;

            SendCommand(cmd);
        }

        /// <summary>
        /// Ask how many notes of a certain denom are stored.
        /// </summary>
        public override int GetNoteAmount(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                // A denomination that is not a channel returns 0 without contacting the device.
                if (GetCurrencyChannelValue(denom) == 0) return 0;

                cmd.CommandData[0] = 0x35;

                // The value goes out in hundredths, so 200 becomes 20000, in bytes 1 to 4. The
                // currency letters follow in bytes 5 to 7, 8 bytes in all.
                var denomBytes = CHelpers.ConvertIntToBytes(denom * 100);
                Array.Copy(denomBytes, 0, cmd.CommandData, 1, denomBytes.Length);

                var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyBytes, 0, cmd.CommandData, 5, currencyBytes.Length);

                cmd.CommandDataLength = 8;
                cmd.EncryptionStatus = true;

                // Only response byte 1 is returned as the note count.
                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData) ? cmd.ResponseData[1] : 0;
            }
        }

        /// <summary>
        /// Set the routing any note to the cashbox.
        /// </summary>
        public override void SetRouting(int denom, bool set, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                // Unknown denominations are ignored without sending anything.
                if (GetCurrencyChannelValue(denom) == 0) return;

                cmd.CommandData[0] = 0x3B;
                // set = true writes 0x00, which is the byte GetRouting reports as true.
                cmd.CommandData[1] = set ? (byte)0x00 : (byte)0x01;

                // The value in hundredths fills bytes 2 to 5, and the currency fills bytes 6 to 8,
                // 9 bytes in all.
                var denomBytes = CHelpers.ConvertIntToBytes(denom * 100);
                Array.Copy(denomBytes, 0, cmd.CommandData, 2, denomBytes.Length);

                var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyBytes, 0, cmd.CommandData, 6, currencyBytes.Length);
                cmd.CommandDataLength = 9;
                cmd.EncryptionStatus = true;

                // The send result is ignored; a listed error response still throws from the check
                // that follows.
                SendCommand(cmd);
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Get the routing of any notes
        /// </summary>
        public override bool GetRouting(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                // An unknown denomination reports false without a query.
                if (GetCurrencyChannelValue(denom) == 0) return false;

                cmd.CommandData[0] = 0x3C;
                var denomBytes = CHelpers.ConvertIntToBytes(denom * 100);
                Array.Copy(denomBytes, 0, cmd.CommandData, 1, denomBytes.Length);

                var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyBytes, 0, cmd.CommandData, 5, currencyBytes.Length);

                cmd.CommandDataLength = 8;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData)) return false;

                // True when the device returns 0x00, the same byte SetRouting sends for set =
                // true.
                return cmd.ResponseData[1] == 0x00;
            }
        }

        /// <summary>
        /// Payout an amount from the device.
        /// </summary>
        public override bool PayoutAmount(int sum, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                errorCode = PayoutAmountErrorCode.OK;

                cmd.CommandData[0] = 0x33;

                // The sum in whole units is sent in hundredths, so 150 becomes 15000 in bytes 1 to
                // 4. The currency fills bytes 5 to 7, and byte 8 selects between the two modes
                // from isRealPay.
                var sumBytes = CHelpers.ConvertIntToBytes(sum * 100);
                Array.Copy(sumBytes, 0, cmd.CommandData, 1, sumBytes.Length);

                var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyBytes, 0, cmd.CommandData, 5, currencyBytes.Length);

                cmd.CommandData[8] = isRealPay
                    ? (byte)0x58
                    : (byte)0x19;
                cmd.CommandDataLength = 9;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                    return false;

                // 0xF5 is handled before CheckGenericResponses, so its reason byte reaches the
                // caller as errorCode instead of an exception.
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }

                // Other listed error codes still throw here, and any remaining code returns true.
                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Payout an amount from the device.
        /// </summary>
        public override bool PayoutByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                var count = 0;

                errorCode = PayoutAmountErrorCode.OK;
                // Denominations that are not known channels are dropped without notice. More than
                // 20 remaining entries throw ArgumentException.
                var payDenominations = denominations
                    .Where(x => GetCurrencyChannelValue(x.Key) != 0)
                    .ToList();

                if (payDenominations == null || payDenominations.Count > 20)
                    throw new ArgumentException();

                // Layout: command byte, entry count, then per entry 2 bytes of note count, 4 bytes
                // of value in hundredths and 3 currency letters (9 bytes), then the mode byte. Two
                // entries fill bytes 2 to 19, the mode byte lands at 20 and the length is 21.
                cmd.CommandData[0] = 0x46;
                cmd.CommandData[1] = (byte)payDenominations.Count;
                count = 2;

                foreach (var denom in payDenominations)
                {
                    // Only the first two bytes of the converted note count are sent.
                    Array.Copy(CHelpers.ConvertIntToBytes(denom.Value).Take(2).ToArray(), 0, cmd.CommandData, count, 2);
                    count += 2;

                    var denomBytes = CHelpers.ConvertIntToBytes(denom.Key * 100);
                    Array.Copy(denomBytes, 0, cmd.CommandData, count, denomBytes.Length);
                    count += denomBytes.Length;

                    var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                    Array.Copy(currencyBytes, 0, cmd.CommandData, count, currencyBytes.Length);
                    count += currencyBytes.Length;
                }

                cmd.CommandData[count] = isRealPay
                    ? (byte)0x58
                    : (byte)0x19;

                cmd.CommandDataLength = (byte)(count + 1);
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                    return false;

                // As in PayoutAmount, 0xF5 is turned into errorCode instead of an exception.
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }

                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Payout an amount from the device leaving the minimum float amount inside.
        /// </summary>
        public override bool FloatAmount(int sum, int minPayout, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                errorCode = PayoutAmountErrorCode.OK;

                cmd.CommandData[0] = 0x3D;

                // The minimum payout in hundredths fills bytes 1 to 4, the sum bytes 5 to 8, the
                // currency bytes 9 to 11 and the mode byte 12, 13 bytes in all.
                var minPayoutBytes = CHelpers.ConvertIntToBytes(minPayout * 100);
                Array.Copy(minPayoutBytes, 0, cmd.CommandData, 1, minPayoutBytes.Length);

                var sumBytes = CHelpers.ConvertIntToBytes(sum * 100);
                Array.Copy(sumBytes, 0, cmd.CommandData, 5, sumBytes.Length);

                var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyBytes, 0, cmd.CommandData, 9, currencyBytes.Length);

                cmd.CommandData[12] = isRealPay
                    ? (byte)0x58
                    : (byte)0x19;
                cmd.CommandDataLength = 13;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                    return false;

                // 0xF5 returns its reason byte as errorCode, and other listed codes throw below.
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }

                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Payout an amount from the device leaving the minimum float amount inside.
        /// </summary>
        public override bool FloatByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            lock (locker)
            {
                var count = 0;

                errorCode = PayoutAmountErrorCode.OK;
                // Same filtering and 20-entry limit as PayoutByDenomination.
                var payDenominations = denominations
                    .Where(x => GetCurrencyChannelValue(x.Key) != 0)
                    .ToList();

                if (payDenominations == null || payDenominations.Count > 20)
                    throw new ArgumentException();

                // Same 9-byte entry layout as PayoutByDenomination, under command 0x44.
                cmd.CommandData[0] = 0x44;
                cmd.CommandData[1] = (byte)payDenominations.Count;
                count = 2;

                foreach (var denom in payDenominations)
                {
                    Array.Copy(CHelpers.ConvertIntToBytes(denom.Value).Take(2).ToArray(), 0, cmd.CommandData, count, 2);
                    count += 2;

                    var denomBytes = CHelpers.ConvertIntToBytes(denom.Key * 100);
                    Array.Copy(denomBytes, 0, cmd.CommandData, count, denomBytes.Length);
                    count += denomBytes.Length;

                    var currencyBytes = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                    Array.Copy(currencyBytes, 0, cmd.CommandData, count, currencyBytes.Length);
                    count += currencyBytes.Length;
                }

                cmd.CommandData[count] = isRealPay
                    ? (byte)0x58
                    : (byte)0x19;

                cmd.CommandDataLength = (byte)(count + 1);
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                    return false;

                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }

                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Retrieve a list of all the note denominations for this validator.
        /// </summary>
        public override Dictionary<int, int> GetAllLevelsNote()
        {
            lock (locker)
            {
                var denomList = new Dictionary<int, int>();

                cmd.CommandData[0] = 0x22;
                cmd.CommandDataLength = 1;
                // A quiet send failure or an unaccepted code gives an empty dictionary.
                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData)) return denomList;

                // Byte 1 is the entry count, and 9-byte entries start at byte 2: a 2-byte note
                // count, a 4-byte value in hundredths and 3 currency letters. Values are divided
                // by 100, and only the first count per value is kept.
                var count = cmd.ResponseData[1];

                for (var i = 2; i < count * 9; i += 9)
                {
                    var noteCount = CHelpers.ConvertBytesToInt16(cmd.ResponseData, i);
                    var value = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 2) / 100;

                    if (!denomList.ContainsKey(value))
                        denomList.Add(value, noteCount);
                }

                return denomList;
            }
        }

        /// <summary>
        /// Try and empty all the notes from payout.
        /// </summary>
        public override bool EmptyAll()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x3F;
                cmd.CommandDataLength = 1;
                // Encrypted one-byte command; true only when the response code is accepted.
                cmd.EncryptionStatus = true;

                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Smart Empty.
        /// </summary>
        public override bool SmartEmpty()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x52;
                cmd.CommandDataLength = 1;
                // Encrypted like EmptyAll, under command 0x52.
                cmd.EncryptionStatus = true;

                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Halt Payout
        /// </summary>
        public override bool HaltPayout()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x38;
                cmd.CommandDataLength = 1;
                // Encrypted like EmptyAll, under command 0x38.
                cmd.EncryptionStatus = true;

                return SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Used to retrieve information about the notes held inside the payout unit.
        /// </summary>
        public override List<BillsInfo> CashboxPayoutOperationData()
        {
            lock (locker)
            {
                var list = new List<BillsInfo>();

                cmd.CommandData[0] = 0x53;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData)) return list;

                // Same entry layout as GetAllLevelsNote, but the currency letters are kept and
                // repeated values are not merged.
                var count = cmd.ResponseData[1];

                for (var i = 2; i < count * 9; i += 9)
                {
                    var noteCount = CHelpers.ConvertBytesToInt16(cmd.ResponseData, i);
                    var value = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 2) / 100;
                    var currency = new Currency
                    {
                        CurrencyShortName = CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 6, 3)
                    };
                    list.Add(new BillsInfo
                    {
                        Denomination = value,
                        BillsCount = noteCount,
                        Currency = currency
                    });
                }

                return list;
            }
        }

        // Метод цикла опроса купюроприемника
        private void PollThreadProc()
        {
            // errorCount holds consecutive failed polls. currentBillInfo is the fallback for
            // STACKED when the channel cannot be resolved. validatorCalculatedState and data
            // remember the last reported state and data, which are used to suppress repeats.
            var errorCount = 0;
            var currentBillInfo = new BillInfo();
            var validatorCalculatedState = ValidatorState.UNKNOWN;
            var nextResetTime = DateTime.MinValue;
            object data = null;
            var isErProcessed = false;

            while (true)
            {
                // Lock the object
                lock (locker)
                {
                    // Waits up to 300 ms for the exit signal while holding locker. Dispose's Set
                    // ends the loop here.
                    if (m_ExitEvent.WaitOne(300, false))
                        break;

                    var validatorNewState = ValidatorState.UNKNOWN;
                    object dataResponse = null;
                    var states = new List<PollResponse>();

                    try
                    {
                        // Опрашиваем состояние и если было событие, то выполняем обработку
                        Poll(ref validatorNewState, ref dataResponse, ref states);
                        // A successful poll ends the failure streak and lets the next streak raise
                        // its error event again.
                        errorCount = 0;
                        isErProcessed = false;
                    }
                    catch
                    {
                        errorCount++;
                    }

                    // After more than 10 consecutive failures (at least about 3 seconds at 300 ms
                    // per loop), the port is reopened and Reset runs. The "not responding" error
                    // event is raised once per streak.
                    if (errorCount > 10)
                    {
                        try
                        {
                            if (nextResetTime >= DateTime.Now.AddMinutes(2)) continue;
                            validatorNewState = ValidatorState.GENERIC_FAILURE;

                            if (!isErProcessed)
                            {
                                OnValidatorError(new ValidatorErrorEventArgs("Купюроприймач не відповідає."));
                                isErProcessed = true;
                            }

                            nextResetTime = DateTime.Now;
                            this.OpenComPort(PortName, BoundRate);
                            this.Reset();
                            // errorCount is zeroed only when OpenComPort and Reset did not throw;
                            // otherwise the next failed poll tries the reset again.
                            errorCount = 0;
                        }
                        catch (Exception ex)
                        {
                            log.Error($"PollThreadProc: Reset failed. Exception: {ex}");
                        }
                    }

                    // A repeated state, or ESCROW, counts IdlingTime down. At zero, polling
                    // resumes even if HoldBill paused it.
                    if (validatorNewState == ValidatorState.ESCROW || validatorNewState == validatorCalculatedState)
                    {
                        IdlingTime--;
                        if (IdlingTime <= 0) NeedToSendPoll = true;
                    }


                    // When several entries arrived and the first repeats the last state, leading
                    // repeats are dropped and the first different state is used. For example, last
                    // STACKED with entries [STACKED, IDLING] gives IDLING with [IDLING].
                    if (states.Count > 1 && validatorNewState == validatorCalculatedState)
                    {
                        var removeFirstNIndex = 0;
                        foreach (var check in states)
                        {
                            if (check.ValidatorState != validatorCalculatedState)
                            {
                                validatorNewState = check.ValidatorState;
                                break;
                            }
                            removeFirstNIndex++;
                        }
                        states = states.Skip(removeFirstNIndex).ToList();
                    }

                    var validatorBeforeIdleStates = new[]
                    {
                        ValidatorState.RETURNED,
                        ValidatorState.REJECTING
                    };

                    // Collapses to IDLING in three cases: DISABLED arrives while already IDLING;
                    // the same state repeats and it is STACKED or RETURNED/REJECTING is among the
                    // entries; or every entry is RETURNED or REJECTING. The matching entry is
                    // removed and IDLING appended, so [RETURNED] becomes [IDLING].
                    if ((CurrentState == ValidatorState.IDLING && validatorNewState == ValidatorState.DISABLED) ||
                        (validatorCalculatedState == validatorNewState && (validatorNewState == ValidatorState.STACKED || states.Any(x => validatorBeforeIdleStates.Contains(x.ValidatorState)))) ||
                        states.Count > 0 && states.All(x => validatorBeforeIdleStates.Contains(x.ValidatorState)))
                    {
                        var oldState = states.FirstOrDefault(x => x.ValidatorState == validatorNewState);
                        states.Remove(oldState);
                        states.Add(new PollResponse(ValidatorState.IDLING));
                        validatorNewState = ValidatorState.IDLING;
                    }

                    // Suppresses a repeat, meaning the same state with no data or equal data
                    // (unless it is in AllowMultiStates), or STACKING right after STACKED. With
                    // fewer than two entries the iteration ends with no event and IdlingTime is
                    // not reset; otherwise the repeated entry is removed and the next one is
                    // reported.
                    if ((validatorNewState == validatorCalculatedState &&
                         (dataResponse == null || dataResponse != null &&
                          dataResponse.Equals(data ?? new object())) &&
                         !AllowMultiStates.Contains(validatorNewState)) ||
                        (validatorCalculatedState == ValidatorState.STACKED &&
                         validatorNewState == ValidatorState.STACKING))
                    {
                        if (states.Count < 2) continue;
                        var newState =
                            states.FirstOrDefault(x => x.ValidatorState == validatorNewState);
                        states.Remove(newState);
                        var nextState = states.FirstOrDefault();
                        validatorNewState = nextState.ValidatorState;
                        dataResponse = nextState.Data;
                    }

                    log.Info(
                        $"ValidatorNewState: {validatorNewState}. STATES: {string.Join(", ", states.Select(x => x.ValidatorState.ToString()).ToArray())}.");

                    // Commits the state, which CurrentState reads through _mValidatorCurState, and
                    // restarts the idle countdown.
                    validatorCalculatedState = validatorNewState;
                    data = dataResponse;
                    _mValidatorCurState = validatorNewState;
                    IdlingTime = 100;
                    // The first entry's state is overwritten with the chosen state, keeping its
                    // data, so the dispatch below always raises the chosen state.
                    if (!states.Any())
                        states.Add(new PollResponse(validatorNewState));
                    else
                        states.FirstOrDefault().ValidatorState = validatorNewState;

                    // Compare Status here
                    foreach (var state in states)
                    {
                        // When the cycle settled on STACKED, STACKING entries are not raised.
                        if (validatorNewState == ValidatorState.STACKED && state.ValidatorState == ValidatorState.STACKING) continue;
                        switch (state.ValidatorState)
                        {
                            // These states raise no event.
                            case ValidatorState.INITIALIZING:
                                continue;
                            case ValidatorState.TIMEOUT:
                                continue;
                            case ValidatorState.NOTE_PATH_OPENED:
                                continue;
                            case ValidatorState.BARCODE_TICKET_VALIDATED:
                                continue;
                            case ValidatorState.PowerUp:
                                // The three power-up states differ only in the two flags passed to
                                // PowerUpEventArgs.
                                PowerUpEventArgs powerUpEventArgs = new PowerUpEventArgs(false, false);
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnPowerUpCallback, powerUpEventArgs);
                                else
                                    OnPowerUp(powerUpEventArgs);
                                continue;
                            case ValidatorState.PowerUpWithBillInValidator:
                                PowerUpEventArgs powerUpEventArgs1 = new PowerUpEventArgs(true, false);
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnPowerUpCallback, powerUpEventArgs1);
                                else
                                    OnPowerUp(powerUpEventArgs1);
                                continue;
                            case ValidatorState.PowerUpWithBillInStacker:
                                PowerUpEventArgs powerUpEventArgs2 = new PowerUpEventArgs(false, true);
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnPowerUpCallback, powerUpEventArgs2);
                                else
                                    OnPowerUp(powerUpEventArgs2);
                                continue;
                            case ValidatorState.INITIALIZE:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnInitializingCallback, null);
                                else
                                    OnInitializing();
                                continue;
                            case ValidatorState.IDLING:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnIdlingCallback, null);
                                else
                                    OnIdling();
                                continue;
                            case ValidatorState.ACCEPTING:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
                                else
                                    OnAcceptingBill();
                                continue;
                            case ValidatorState.STACKING:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnStackingBillCallback, null);
                                else
                                    OnStackingBill();
                                continue;
                            case ValidatorState.UNSTACKING:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnReturningBillCallback, null);
                                else
                                    OnReturningBill();
                                continue;
                            case ValidatorState.DISABLED:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnDisabledCallback, null);
                                else
                                    OnDisabled();
                                continue;
                            case ValidatorState.HOLDING:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
                                else
                                    OnHoldingBill();
                                continue;
                            case ValidatorState.BUSY:
                                // Busy data is multiplied by 100 before it is passed on.
                                BusyEventArgs args2 = new BusyEventArgs((ulong)(Convert.ToInt32(state.Data) * 100));
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBusyCallback, args2);
                                else
                                    OnBusy(args2);
                                continue;
                            case ValidatorState.REJECTING:
                                // The data is the rejection byte from QueryRejection, cast to
                                // ValidatorRejectCode.
                                RejectingBillEventArgs args3 =
                                    new RejectingBillEventArgs(
                                        (ValidatorRejectCode)Convert.ToInt32(state.Data));
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnRejectingBillCallback, args3);
                                else
                                    OnRejectingBill(args3);
                                continue;
                            case ValidatorState.DROP_CASSETTE_FULL:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                                else
                                    OnCassetteFull();
                                continue;
                            case ValidatorState.DROP_CASSETTE_OUT_OF_POSITION:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
                                else
                                    OnCassetteRemoved();
                                continue;
                            case ValidatorState.VALIDATOR_JAMMED:
                                BillJammedEventArgs args5 =
                                    new BillJammedEventArgs(true, false);
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillJammedCallback, args5);
                                else
                                    OnBillJammed(args5);
                                continue;
                            case ValidatorState.DROP_CASSETTE_JAMMED:
                                BillJammedEventArgs args6 =
                                    new BillJammedEventArgs(false, true);
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillJammedCallback, args6);
                                else
                                    OnBillJammed(args6);
                                continue;
                            case ValidatorState.CHEATED:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnCheatedCallback, null);
                                else
                                    OnCheated();
                                continue;
                            case ValidatorState.PAUSED:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnPauseCallback, null);
                                else
                                    OnPause();
                                continue;
                            case ValidatorState.GENERIC_FAILURE:
                                FailureEventArgs args7 =
                                    new FailureEventArgs(
                                        (ValidatorFailureCode)Convert.ToInt32(state.Data));
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnFailureCallback, args7);
                                else
                                    OnFailure(args7);
                                continue;
                            case ValidatorState.ESCROW:
                                // ESCROW data is a 1-based channel number. An unresolved channel
                                // gives an empty BillInfo with denomination 0.
                                var billInfo = GetBillInfo(Convert.ToInt32(state.Data)) ?? new BillInfo();
                                var args8 = new EscrowBillEventArgs(billInfo.UlDenomination, billInfo.ValidatorCurrency);

                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnEscrowBillCallback, args8);
                                else
                                    OnEscrowBill(args8);
                                continue;
                            case ValidatorState.STACKED:
                                // When the channel does not resolve, STACKED falls back to
                                // currentBillInfo. That field is set to null afterwards, so later
                                // fallbacks use a new empty BillInfo.
                                var billInfo2 = GetBillInfo(Convert.ToInt32(state.Data)) ?? currentBillInfo ?? new BillInfo();
                                var args9 = new BillStackedEventArgs(billInfo2.UlDenomination, billInfo2.ValidatorCurrency, default(BillType), false);
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillStackedCallback, args9);
                                else
                                    OnBillStacked(args9);
                                currentBillInfo = null;
                                continue;
                            case ValidatorState.NOTE_TRANSFERED_TO_STACKER:
                                // Uses the args Poll built from the 7-byte block, or a zero-value
                                // fallback if the data is of another type.
                                var args10 = state.Data as BillTransferedToStackerEventArgs ?? new BillTransferedToStackerEventArgs(0, default(ValidatorCurrency), default(BillType));
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillTransferedToStackerback, args10);
                                else
                                    OnBillTransferedToStacker(args10);
                                currentBillInfo = null;
                                continue;
                            case ValidatorState.RETURNED:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
                                else
                                    OnBillReturned();
                                continue;
                            case ValidatorState.DISPENSING:
                                // Dispense-style states carry the whole-unit value from
                                // GetDispensingDenom and are always reported as UAH.
                                BillInfo billInfo3 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs args11 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo3 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillDispensedCallback, args11);
                                else
                                    OnBillDispensed(args11);
                                continue;
                            case ValidatorState.DISPENSING_2:
                                BillInfo billInfo2_2 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs args11_2 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo2_2 });

                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnBillDispensingCallback, args11_2);
                                else
                                    OnBillDispensing(args11_2);
                                continue;
                            case ValidatorState.FLOATED:
                                BillInfo billInfo4 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs args12 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo4 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnFloatedCallback, args12);
                                else
                                    OnFloated(args12);
                                continue;
                            case ValidatorState.FLOATING:
                                BillInfo billInfo5 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs args13 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo5 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnFloatingCallback, args13);
                                else
                                    OnFloating(args13);
                                continue;
                            case ValidatorState.EMPTYING:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnEmptyingCallback, null);
                                else
                                    OnEmptying();
                                continue;
                            case ValidatorState.EMPTIED:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnEmptiedCallback, null);
                                else
                                    OnEmptied();
                                continue;
                            case ValidatorState.SMART_EMPTYING:
                                BillInfo billInfo10 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs dispensingArgs2 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo10 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnSmartEmptyingCallback, dispensingArgs2);
                                else
                                    OnSmartEmptying(dispensingArgs2);
                                continue;
                            case ValidatorState.SMART_EMPTIED:
                                BillInfo billInfo11 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs dispensingArgs3 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo11 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnSmartEmptiedCallback, dispensingArgs3);
                                else
                                    OnSmartEmptied(dispensingArgs3);
                                continue;
                            case ValidatorState.HOPPER_JAMMED:
                                BillInfo billInfo12 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs dispensingArgs4 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo12 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnHopperJammedCallback, dispensingArgs4);
                                else
                                    OnHopperJammed(dispensingArgs4);
                                continue;
                            case ValidatorState.HALTED:
                                // HALTED data is the list from GetIncomplete; a missing list
                                // becomes an empty one.
                                var incompletes2 = state.Data as List<IncompletePayout> ?? new List<IncompletePayout>();
                                var args14 = new IncompleteEventArgs { Incompletes = incompletes2 };
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnIncompletePayoutCallback, args14);
                                else
                                    OnIncompletePayout(args14);
                                continue;
                            case ValidatorState.INCOMPLETE_FLOAT:
                                var incompletes5 = state.Data as List<IncompletePayout> ?? new List<IncompletePayout>();
                                var args16 = new IncompleteEventArgs { Incompletes = incompletes5 };
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnIncompleteFloatCallback, args16);
                                else
                                    OnIncompleteFloat(args16);
                                continue;
                            case ValidatorState.NOTE_HELD_IN_BEZEL:
                                // Passes the args Poll built for the bezel event and then clears
                                // the fallback bill.
                                var args17 = state.Data as NoteHeldInBezelEventArgs;
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnNoteHeldInBezelCallback, args17);
                                else
                                    OnNoteHeldInBezel(args17);
                                currentBillInfo = null;
                                continue;
                            case ValidatorState.NOTE_STORED:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnNoteStoredCallback, null);
                                else
                                    OnNoteStored();
                                continue;
                            case ValidatorState.JAM_RECOVERY:
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnJamRecoveryCallback, null);
                                else
                                    OnJamRecovery();
                                continue;
                            case ValidatorState.ERROR_DURING_PAYOUT:
                                // Passes the ErrorDuringPayoutEventArgs that Poll built, including
                                // the error code byte.
                                var args18 = state.Data as ErrorDuringPayoutEventArgs;
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnErrorDuringPayoutCallback, args18);
                                else
                                    OnErrorDuringPayout(args18);
                                continue;
                            case ValidatorState.NOTE_INTO_STORE_AT_RESET:
                                // The data is the number Poll computed for this reset-time event,
                                // passed on as UlDenomination in UAH.
                                BillInfo billInfo20 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs dispensingArgs5 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo20 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnNoteIntoStoreAtResetCallback, dispensingArgs5);
                                else
                                    OnNoteIntoStoreAtReset(dispensingArgs5);
                                continue;
                            case ValidatorState.NOTE_INTO_STACKER_AT_RESET:
                                BillInfo billInfo21 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs dispensingArgs6 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo21 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnNoteIntoStackerAtResetCallback, dispensingArgs6);
                                else
                                    OnNoteIntoStackerAtReset(dispensingArgs6);
                                continue;
                            case ValidatorState.NOTE_DISPENSED_AT_RESET:
                                BillInfo billInfo22 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs dispensingArgs7 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo22 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnNoteDispensedAtResetCallback, dispensingArgs7);
                                else
                                    OnNoteDispensedAtReset(dispensingArgs7);
                                continue;
                            case ValidatorState.PAYOUT_HALTED:
                                BillInfo billInfo13 = new BillInfo() { UlDenomination = Convert.ToUInt64(state.Data), ValidatorCurrency = ValidatorCurrency.UAH };
                                DispensingBillEventArgs args15 = new DispensingBillEventArgs(new List<BillInfo>() { billInfo13 });
                                if (m_CallEventsAsync)
                                    m_AsyncOperation.Post(m_OnPayoutHaltedCallback, args15);
                                else
                                    OnNoteDispensedAtReset(args15);
                                continue;
                            // Any other state raises no event.
                            default:
                                continue;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
