/*
 * Drives a bill validator over a serial port with framed commands that carry a one-byte length and
 * a CRC-16 trailer, and turns its polled status into driver events. Open finds and identifies the
 * device, loads its 24-slot bill table into m_MapBillTab, then starts a background thread that
 * polls at most once per 200 ms and raises an event whenever the reported state or its data byte
 * changes. Command methods such as Reset, Enable and StackBill, and the polling thread, all take
 * m_ComPort as a lock, so each request stays paired with its response on the wire. The bill table
 * mirrors the enable, escrow and security flags locally, and every bitmask command is rebuilt from
 * those flags. An optional blocking mode, driven by BlockValidatorOnStates and related members,
 * can hold the reported state fixed until a chosen state releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Exceptions;
using log4net.Appender;
using Utilities;
using Garvifen.Terminal.Devices.Validators.CashValidator;
using Garvifen.BusinessObjects;
using SettingsConfig;
using log4net;

namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    /// <summary>
    /// Driver for CashCode bill validator.
    /// </summary>
    public class CashCodeValidator : BaseValidator
    {
        private readonly ILog Logger = LogManager.GetLogger(typeof(CashCodeValidator));
        /// <summary>
        /// Resolved once when the driver is created; only ValidatorSettings.SecureMode is read from
        /// it, when the device reports Initialize.
        /// </summary>
        private SettingsConfig.Settings settings = DependencyManager.Resolve<SettingsManager>().Settings;
        /// <summary>
        /// Holds the recent run of Cassette_Full and Disabled states that CheckCassFullNeedReset
        /// inspects. It is cleared on Initialize, when it reaches nine entries, and after a forced
        /// reset.
        /// </summary>
        private List<ValidatorState> lastStates = new List<ValidatorState>();
        /// <summary>
        /// Minimum time in milliseconds between the starts of two polls; GetPollingDelay subtracts
        /// the time already spent from it.
        /// </summary>
        private const int MinimalPollDelay = 200;
        /// <summary>
        /// Set once a Cassette_Full state has been seen since the last clear; until then
        /// CheckCassFullNeedReset records nothing.
        /// </summary>
        private bool _hasCassFull = false;

        #region public properties

        /// <summary>
        /// Returns validator part number for the firmware.
        /// </summary>
        public override string PartNumber
        { get { return string.Format("CashCode {0}", ByteArrayToString(m_PartNum, 0, m_PartNum.Length, Encoding.ASCII)); } }

        /// <summary>
        /// Returns validator serial number.
        /// </summary>
        public override string SerialNumber
        { get { return ByteArrayToString(m_SerialNum, 0, m_SerialNum.Length, Encoding.ASCII); } }

        /// <summary>
        /// Returns validator asset number.
        /// </summary>
        public override byte[] AssetNumber
        { get { return m_AssetNum; } }

        /// <summary>
        /// Returns current validator state 
        /// </summary>
        public override ValidatorState CurrentState
        { get { return _mValidatorCurState; } }

        /// <summary>
        /// Returns current validator max bill index 
        /// </summary>
        public override int MaxBillIndex
        { get { return 23; } }

        /// <summary>
        /// Returns true if the connection with the validator is active.
        /// </summary>
        public override bool IsOpen
        { get { return m_ComPort.IsOpen; } }

        /// <summary>
        /// Returns device type.
        /// </summary>
        public override Interfaces.CashValidator.Enums.Validators ValidatorType
        { get { return Interfaces.CashValidator.Enums.Validators.CashCode; } }

        /// <summary>
        /// Gets or sets the port to be used.
        /// </summary>
        public override string PortName
        {
            // While the port is open, the live port name is returned, which after auto-detection
            // is the port that answered. Otherwise the stored name is returned, which may still be
            // "-1" or empty, meaning scan all ports.
            get { return m_ComPort.IsOpen ? m_ComPort.PortName : m_PortName; }
            set { m_PortName = value; }
        }

        /// <summary>
        /// Gets or sets serial port BaudRate.
        /// </summary>
        [DefaultValue(9600)]
        public int BaudRate
        {
            get { return m_BaudRate; }
            set
            {
                // A new value takes effect at once on an open port; otherwise it is only stored
                // and OpenSerialPort applies it on the next open. ReadTimeout and WriteTimeout
                // behave the same way.
                if (m_ComPort.IsOpen)
                {
                    m_BaudRate = value;
                    m_ComPort.BaudRate = value;
                }
                else
                    m_BaudRate = value;
            }
        }

        /// <summary>
        /// Gets or sets serial port read timeout in millisseconds.
        /// </summary>
        [DefaultValue(1000)]
        public int ReadTimeout
        {
            get { return m_ReadTimeout; }
            set
            {
                if (m_ComPort.IsOpen)
                {
                    m_ReadTimeout = value;
                    m_ComPort.ReadTimeout = value;
                }
                else
                    m_ReadTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets serial port write timeout in millisseconds.
        /// </summary>
        [DefaultValue(1000)]
        public int WriteTimeout
        {
            get { return m_WriteTimeout; }
            set
            {
                if (m_ComPort.IsOpen)
                {
                    m_WriteTimeout = value;
                    m_ComPort.WriteTimeout = value;
                }
                else
                    m_WriteTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the way to call driver events. If set to true, driver calls event
        /// handlers asynchronously.
        /// </summary>
        [DefaultValue(true)]
        public bool CallEventsAsync
        {
            // When true, events are posted through m_AsyncOperation instead of being raised
            // directly on the polling thread.
            get { return m_CallEventsAsync; }
            set { m_CallEventsAsync = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Opens connection with the device and starts polling thread.
        /// </summary>
        public override void Open()
        {
            // Calling Open while the port is already open does nothing, so a second polling thread
            // is never started by a repeated call.
            if (!IsOpen)
            {
                Detect();

                // A blocked device still gets its polling thread. A failure to load the bill table
                // here is only logged, because the Initialize state handler loads the table again
                // when it is empty.
                if (IsBlocked)
                {
                    Logger.Warn($"Пристрій заблоковано BlockedState:{BlockedState}. Запускаємо лише опитування статусу.");
                    try
                    {
                        InitializeBillTable();
                        UpdateBillTable();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Таблицю купюр не отримано на заблокованому пристрої: " + ex.Message + ". Повторимо після Initialize.");
                    }
                }
                else
                {
                    // On an unblocked device a bill table failure is fatal: the port is closed and
                    // released before the exception is rethrown, so a later Open can reserve it
                    // again.
                    try
                    {
                        InitializeBillTable();
                        UpdateBillTable(); 
                    }
                    catch
                    {
                        ClosePort();
                        SerialPortManager.ReleasePort(m_PortName);
                        throw;
                    }
                }
                    
                
                // The thread runs PollThreadProc until m_ExitEvent is signalled. Its apartment
                // state has to be set before Start, because the runtime rejects that call on a
                // started thread.
                m_PollThread = new Thread(PollThreadProc);
                m_PollThread.Name = "CashCode";
                m_PollThread.SetApartmentState(ApartmentState.STA);
                m_PollThread.Start();
            }
        }

        /// <summary>
        /// Sends one security command per bill in the table. Each command carries the full 24-bit
        /// mask, built from the stored flags plus the change for that bill, so a table of N bills
        /// takes N round trips.
        /// </summary>
        private void SetSecurity(bool mode)
        {
            foreach (var bill in m_MapBillTab)
            {
                SetBillSecurity(bill.Key, mode);
            }
        }

        /// <summary>
        /// Resets validator and moves bill to the box (if any inserted).
        /// </summary>
        public override void Reset()
        {
            // On a blocked device nothing is sent, and the local bill flags are left unchanged.
            if (IsBlocked)
            {
                Logger.Warn($"Пристрій заблоковано BlockedState:{BlockedState}. Пропускаємо Reset.");
                return;
            }

            // Holding the port lock across send and read keeps the polling thread from slipping
            // its own frame between them. The lock is reentrant, so the nested locks in
            // SendCommand and ReadResponse do not deadlock.
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_RESET, null);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                // Success is a one-byte payload equal to zero, with len - 5 taken as the payload
                // length. Any other answer, including a longer one, throws CommunicationError
                // without sending ACK or NAK.
                if (((rsp.len - 5) != 1) || (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                // After a successful reset the mirror treats every bill as disabled, without
                // escrow and at normal security. The next EnableBill or SetBillSecurity builds its
                // mask from these flags.
                foreach (var bill in m_MapBillTab)
                {
                    bill.Value.BEnabled = false;
                    bill.Value.BEscrow = false;
                    bill.Value.BHighSecurity = false;
                }
            }
        }

        /// <summary>
        /// Disables validator.
        /// </summary>
        public override void Disable()
        {
            lock (m_ComPort)
            {
                // Six zero bytes clear both masks. The first three bytes are the 24-bit enable
                // mask and the last three the escrow mask, most significant byte first, laid out
                // as EnableBill builds them.
                byte[] data = new byte[6] { (byte)(0x00), (byte)(0x00), (byte)(0x00), (byte)(0x00), (byte)(0x00), (byte)(0x00) };
                SendCommand(CC_COMMAND.CC_CMD_ENABLE_BILLS, data);
                ReadResponse();
                
                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                if (((rsp.len - 5) != 1) || (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                // Only enable and escrow are cleared in the mirror; the security flags are kept.
                foreach (var bill in m_MapBillTab)
                {
                    bill.Value.BEnabled = false;
                    bill.Value.BEscrow = false;
                }
            }
        }

        /// <summary>
        /// Enables validator.
        /// </summary>
        /// <param name="bEscrow">If true all bills will be enabled both for stacking and holding.</param>
        public override void Enable(bool bEscrow)
        {   
            lock (m_ComPort)
            {
                // All 24 enable bits are set, whichever slots hold bills. The escrow bits for all
                // slots are set only when bEscrow is true; otherwise bills are enabled without
                // escrow.
                byte[] data = new byte[6] { (byte)(0xFF), (byte)(0xFF), (byte)(0xFF), (byte)(0x00), (byte)(0x00), (byte)(0x00) };
                if (bEscrow == true)
                {
                    data[3] = (byte)(0xFF);
                    data[4] = (byte)(0xFF);
                    data[5] = (byte)(0xFF);
                }
                SendCommand(CC_COMMAND.CC_CMD_ENABLE_BILLS, data);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                if (((rsp.len - 5) != 1) || (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                // The device mask covers all 24 slots, but flags are updated only for the slots
                // present in the table.
                foreach (var bill in m_MapBillTab)
                {
                    bill.Value.BEnabled = true;
                    bill.Value.BEscrow = bEscrow;
                }
            }
        }

        /// <summary>
        /// Stacks a bill. Driver must be in Escrow state.
        /// </summary>
        public override void StackBill()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_STACK, null);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                // Same check as Reset: exactly one payload byte, and it must be zero. Any other
                // length or value throws CommunicationError.
                if ((nDataLen) == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }
                else
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
            }
        }

        /// <summary>
        /// Returns a bill to the client. Driver must be in Escrow state.
        /// </summary>
        public override void ReturnBill()
        {
            // Only ReturnBill is skipped on a blocked device; StackBill and HoldBill are still
            // sent.
            if (IsBlocked)
            {
                Logger.Warn($"Пристрій заблоковано BlockedState:{BlockedState}. Пропускаємо ReturnBill.");
                return;
            }
            lock (m_ComPort)
            {
                
                SendCommand(CC_COMMAND.CC_CMD_RETURN, null);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                if ((nDataLen) == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }
                else
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
            }
        }

        /// <summary>
        /// Holds the bill in escrow position. Driver must be in Escrow state.
        /// </summary>
        public override void HoldBill()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_HOLD, null);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                if ((nDataLen) == 1)
                {
                    int offset = Marshal.SizeOf(typeof(CC_RSPHDR));
                    if (m_RspBuf[offset] != 0)
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }
                else
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
            }
        }

        /// <summary>
        /// Checks whether or not validator supports a bill with specific index.
        /// </summary>
        /// <param name="index">Bill index.</param>
        /// <returns>True if the bill with given index is supported.</returns>
        public override bool IsBillSupported(int index)
        {
            lock (m_ComPort)
            {
                bool bSupported = false;
                // Valid indexes run from 0 to 23 and must also be in the loaded table, which holds
                // only slots with a nonzero denomination. A negative index, or any index while the
                // table is empty, gives false.
                if ((index < 24) && (m_MapBillTab.ContainsKey(index)))
                    bSupported = true;

                return bSupported;
            }
        }

        /// <summary>
        /// Returns bill info with specific index.
        /// </summary>
        /// <param name="index">Bill index.</param>
        /// <returns>Bill info.</returns>
        public override BillInfo GetBillInfo(int index)
        {
            lock (m_ComPort)
            {
                // GetBillIndex returns 24 when nothing matches, so a failed denomination lookup
                // ends here as CommunicationError. Negative or missing indexes fail the next
                // check.
                if (index >= 24)
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                if (!m_MapBillTab.ContainsKey(index))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                BillInfo mdRes;
                m_MapBillTab.TryGetValue(index, out mdRes);
                // A stored denomination above 1000 is divided by 1000 and the bill is marked
                // BFake. mdRes is the object held in the map, so the change is kept: 20000 becomes
                // 20 on the first call and stays 20 with BFake true afterwards.
                if (mdRes != null && mdRes.UlDenomination > 1000)
                {
                    mdRes.UlDenomination = mdRes.UlDenomination / 1000;
                    mdRes.BFake = true;
                }
                return mdRes;
            }
        }

        /// <summary>
        /// Returns bill info with specific denomination and currency.
        /// </summary>
        /// <param name="ulDenom">Bill denomination.</param>
        /// <param name="validatorCurrency">Bill currency.</param>
        /// <returns>Bill info.</returns>
        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            lock (m_ComPort)
            {
            
                // A miss in GetBillIndex yields 24, which the index overload rejects with
                // CommunicationError.
                int nIdx = GetBillIndex(ulDenom, validatorCurrency);
                return GetBillInfo(nIdx);
            }
        }

        /// <summary>
        /// Enables / disables specific bill.
        /// </summary>
        public void EnableBill(int index, bool bEnable, bool bEscrow)
        {
            
            lock (m_ComPort)
            {
                if (index >= 24)
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                if (!m_MapBillTab.ContainsKey(index))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                BillInfo mdRes;
                m_MapBillTab.TryGetValue(index, out mdRes);

                // Nothing is sent when the requested enable and escrow flags already match the
                // stored ones.
                if ((mdRes.BEnabled != bEnable) || (mdRes.BEscrow != bEscrow))
                {
                    int nEnableCode = 0;
                    int nEscrowCode = 0;
                    // Both masks are rebuilt from the stored flags of every bill, and then only
                    // the bit for index is changed, so all other bills keep their current state on
                    // the device.
                    foreach (var bill in m_MapBillTab)
                    {
                        int nKey = bill.Key;
                        if (bill.Value.BEnabled == true)
                            nEnableCode |= (1 << nKey);

                        if (bill.Value.BEscrow == true)
                            nEscrowCode |= (1 << nKey);
                    }
                    

                    if (bEnable)
                        nEnableCode |= (1 << index);
                    else
                        nEnableCode &= ~(1 << index);

                    if (bEscrow)
                        nEscrowCode |= (1 << index);
                    else
                        nEscrowCode &= ~(1 << index);

                    // The mask is laid out most significant byte first: data[0] holds bits 16-23,
                    // data[1] bits 8-15 and data[2] bits 0-7, and data[3..5] hold the escrow mask
                    // in the same order. For example, enabling only index 10 gives nEnableCode
                    // 0x400, so data[0..2] is 00 04 00.
                    byte[] data = new byte[6] { (byte)(0x00), (byte)(0x00), (byte)(0x00), (byte)(0x00), (byte)(0x00), (byte)(0x00) };
                    if (nEnableCode != 0)
                    {
                        data[0] = (byte)((nEnableCode >> 16) & 0xFF);
                        data[1] = (byte)((nEnableCode >> 8) & 0xFF);
                        data[2] = (byte)((nEnableCode) & 0xFF);
                    }

                    if (nEscrowCode != 0)
                    {
                        data[3] = (byte)((nEscrowCode >> 16) & 0xFF);
                        data[4] = (byte)((nEscrowCode >> 8) & 0xFF);
                        data[5] = (byte)((nEscrowCode) & 0xFF);
                    }

                    SendCommand(CC_COMMAND.CC_CMD_ENABLE_BILLS, data);
                    ReadResponse();

                    CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                    int nDataLen = rsp.len - 5;
                    if ((rsp.len - 5) != 1 || (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0))
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                    // The mirror is updated only after the device acknowledges with a zero byte,
                    // so a failed command leaves the stored flags unchanged.
                    mdRes.BEnabled = bEnable;
                    mdRes.BEscrow = bEscrow;
                }
            }
        }

        /// <summary>
        /// Enables / disables specific bill by denomination and currency.
        /// </summary>
        public void EnableBill(ulong ulDenom, ValidatorCurrency validatorCurrency, bool bEnable, bool bEscrow)
        {
            lock (m_ComPort)
            {
                // The nested lock is taken again by the same thread inside EnableBill, which
                // Monitor allows.
                int nIdx = GetBillIndex(ulDenom, validatorCurrency);
                EnableBill(nIdx, bEnable, bEscrow);  
            }
        }

        /// <summary>
        /// Sets security level for a specific bill.
        /// </summary>
        public void SetBillSecurity(int index, bool bHighSecurity)
        {
            
            lock (m_ComPort)
            {
                BillInfo mdRes = null;
                if (index >= 24)
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                if (!m_MapBillTab.ContainsKey(index))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                m_MapBillTab.TryGetValue(index, out mdRes);

                // Same scheme as EnableBill, but with a single 24-bit mask in three bytes. For
                // example, high security on indexes 0 and 1 gives 0x000003, sent as 00 00 03.
                int nSecurityCode = 0;
                foreach (var bill in m_MapBillTab)
                {
                    int nKey = bill.Key;
                    if (bill.Value.BHighSecurity == true)
                        nSecurityCode |= (1 << nKey);
                }

                if (bHighSecurity)
                    nSecurityCode |= (1 << index);
                else
                    nSecurityCode &= ~(1 << index);

                byte[] data = new byte[3] { (byte)(0x00), (byte)(0x00), (byte)(0x00) };
                if (nSecurityCode != 0)
                {
                    data[0] = (byte)((nSecurityCode >> 16) & 0xFF);
                    data[1] = (byte)((nSecurityCode >> 8) & 0xFF);
                    data[2] = (byte)((nSecurityCode) & 0xFF);
                }

                SendCommand(CC_COMMAND.CC_CMD_SET_SECURITY, data);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                if ((rsp.len - 5) != 1 || (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                // The stored flag changes only after the zero acknowledgement, so a failed command
                // leaves it as it was.
                mdRes.BHighSecurity = bHighSecurity;
            }
        }

        /// <summary>
        /// Sets security level for a specific bill using its denomination and currency.
        /// </summary>
        public void SetBillSecurity(ulong ulDenom, ValidatorCurrency validatorCurrency, bool bHighSecurity)
        {
            
            lock (m_ComPort)
            {
                int nIdx = GetBillIndex(ulDenom, validatorCurrency);
                SetBillSecurity(nIdx, bHighSecurity);
            }
        }
        #endregion
        

        /// <summary>
        /// Gets description for a specific reject code.
        /// </summary>
        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            // Translates the data byte of a Rejecting state into English text. Codes not listed
            // give "Unknown error".
            switch (code)
            {
                case ValidatorRejectCode.InsertionError: return "Insertion error";
                case ValidatorRejectCode.DielectricError: return "Dielectric error";
                case ValidatorRejectCode.PreviouslyInsertedBillRemainsInHead: return "Previously inserted bill remains in head";
                case ValidatorRejectCode.CompensationErrorMultiplyingFactorError: return "Compensation error/multiplying factor error";
                case ValidatorRejectCode.BillTransportError: return "Bill transport error";
                case ValidatorRejectCode.IdentificationError: return "Identification error";
                case ValidatorRejectCode.VerificationError: return "Verification error";
                case ValidatorRejectCode.OpticSensorError: return "Optic Sensor error";
                case ValidatorRejectCode.ReturnByInhibitDenominationError: return "Return by \"inhibit denomination\" error";
                case ValidatorRejectCode.CapacitanceError: return "Capacitance error";
                case ValidatorRejectCode.OperationError: return "Operation error";
                case ValidatorRejectCode.LengthError: return "Length error";
                case ValidatorRejectCode.BanknoteUVPropertiesDoNotMeetThePredefinedCriteria: return "Banknote UV properties do not meet the predefined criteria";
                case ValidatorRejectCode.BarCodeTakenButUnableToReadTrailingData: return "Bill taken was treated as a barcode but no reliable data can be read from it";
                case ValidatorRejectCode.BarCodeTakenButBarCodeDataInconsistent: return "Barcode data was read (at list partially) but is inconsistent";
                case ValidatorRejectCode.BarCodeTakenButNoSynchronization: return "Barcode was not read as no synchronization was established";
                case ValidatorRejectCode.BarCodeTakenButTrailingDataIsCorrupt: return "Barcode was read but trailing data is corrupt";
                default: return "Unknown error";
            }
        }

        /// <summary>
        /// Gets description for a specific failure code.
        /// </summary>
        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            // Translates the data byte of a Failure state into English text. Codes not listed give
            // "Unknown error".
            switch (code)
            {
                case ValidatorFailureCode.DropCassetteMotorFailure: return "Drop Cassette Motor failure";
                case ValidatorFailureCode.TransportMotorSpeedFailure: return "Transport Motor Speed failure";
                case ValidatorFailureCode.TransportMotorFailure: return "Transport Motor failure";
                case ValidatorFailureCode.AligningMotorFailure: return "Aligning Motor failure";
                case ValidatorFailureCode.InitialCassetteStatusFailure: return "Initial Cassette Status failure";
                case ValidatorFailureCode.OpticCanalFailure: return "One of the optic sensors has failed to provide its response";
                case ValidatorFailureCode.MagnetometerCanalFailure: return "Inductive sensor failed to respond";
                case ValidatorFailureCode.CapacitanceCanalFailure: return "Capacitance sensor failed to respond";
                default: return "Unknown error";
            }
        }
        
        #region Private methods
        
        /// <summary>
        /// Cast byte array to string
        /// </summary>
        /// <param name="array">Input array</param>
        /// <param name="offset">Offset </param>
        /// <param name="count">Count of chars needed</param>
        /// <param name="enc">Byte encoding</param>
        /// <returns></returns>
        public string ByteArrayToString(byte[] array, int offset, int count, Encoding enc)
        {
            // Decodes count bytes starting at offset, then trims NUL and space characters from
            // both ends. An identification field padded with spaces or zeros comes out as its text
            // alone; "ABC  " becomes "ABC".
            int numChars = enc.GetCharCount(array, offset, count);
            char[] chars = new char[numChars];
            chars = enc.GetChars(array, offset, count);
            char[] symbols = new char[2]{(char)0, (char)0x20};
            return new string(chars).Trim(symbols);
        }

        /// <summary>
        /// Returns index of the bill with specific denomination and currency.
        /// </summary>
        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // 24 is one past the last valid index and serves as the not-found result. The first
            // matching entry in the map's enumeration order wins.
            int nIdx = 24;
            foreach (var bill in m_MapBillTab)
            {
                // An Undefined currency matches any currency, so the denomination alone decides.
                // The comparison uses the stored denomination, which GetBillInfo may already have
                // divided.
                if (bill.Value.UlDenomination == ulDenom)
                    if (validatorCurrency == ValidatorCurrency.Undefined || bill.Value.ValidatorCurrency == validatorCurrency)
                    {
                        nIdx = bill.Key;
                        break;
                    }
            }

            return nIdx;
        }

        /// <summary>
        /// Returns currency based on device-specific code.
        /// </summary>
        /// <param name="countryCode">Device-specific code.</param>
        /// <returns>One of the ValidatorCurrency constants.</returns>
        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            ValidatorCurrency validatorCurrency = ValidatorCurrency.Undefined;
            string str = new string(countryCode);
            // The comparison ignores case. "UKR" and "UAH" both mean Ukrainian, and any other code
            // gives Undefined.
            switch (str.ToUpper())
            {
                case "UKR":
                case "UAH":
                    validatorCurrency = ValidatorCurrency.Ukrainian;
                    break;
                case "RUS":
                    validatorCurrency = ValidatorCurrency.Russian;
                    break;
                case "USA":
                    validatorCurrency = ValidatorCurrency.USA;
                    break;
                case "EUR":
                    validatorCurrency = ValidatorCurrency.Euro;
                    break;
            }

            return validatorCurrency;
        }
 
        /// <summary>
        /// Reads device status and additional response data (if any)
        /// </summary>
        /// <param name="validatorState">Output parameter which contains the device status.</param>
        /// <param name="data">Output parameter that contains the additional response data.</param>
        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {
            lock (m_ComPort)
            {
                // The parameters are ref, so the caller already sees Unknown and 0 if any later
                // step throws.
                validatorState = ValidatorState.Unknown;
                data = 0;

                // The poll frame is a fixed byte sequence written directly, not built by
                // SendCommand.
                byte[] pollCmd = new byte[] {0x02, 0x03, 0x06, 0x33, 0xDA, 0x81};

                WriteToSerialPort(pollCmd, 0, pollCmd.Length);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int nDataLen = rsp.len - 5;
                // A one-byte answer of 0xFF or 0x30 is rejected as a communication error before it
                // can be read as a state.
                if (nDataLen == 1)
                {
                    if ((m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF) || (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0x30))
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }

                // A single data byte is the state alone. Two bytes are the state plus a data byte,
                // which PollThreadProc reads as a bill index, a reject or failure code, or a busy
                // time. Any other length is NAKed and throws.
                if (nDataLen == 1)
                {
                    int nOffset = Marshal.SizeOf(typeof(CC_RSPHDR));
                    validatorState = (ValidatorState)m_RspBuf[nOffset];
                    data = 0;
                }
                else
                    if (nDataLen == 2)
                    {
                        validatorState = (ValidatorState)m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))];
                        data = m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 1];
                    }
                    else
                    {
                        SendNAK();
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                    }

                // Only an answer that was parsed successfully is ACKed.
                SendACK();
            }
        }

        /// <summary>
        /// Opens serial port.
        /// </summary>
        /// <param name="name">Port to be opened.</param>
        public void OpenSerialPort(string name)
        {
            lock (m_ComPort)
            {
                // Any open connection is closed first, so reopening the same name during error
                // recovery starts from a fresh port.
                ClosePort();
                SerialPortFixer.Execute(name);
                m_ComPort.PortName = name;
                m_ComPort.BaudRate = m_BaudRate;
                // The frame format is fixed at 8 data bits, no parity and one stop bit. Only speed
                // and timeouts come from the properties.
                m_ComPort.Parity = Parity.None;
                m_ComPort.DataBits = 8;
                m_ComPort.StopBits = StopBits.One;
                m_ComPort.ReadTimeout = m_ReadTimeout;
                m_ComPort.WriteTimeout = m_WriteTimeout;

                m_ComPort.Open();
            }
            
        }

        /// <summary>
        /// Detects device on the specified ports.
        /// </summary>
        public override void Detect()
        {
            lock (m_ComPort)
            {
                ClosePort();
                // "-1" or an empty name means scan every available port; any other name is used as
                // given.
                if (m_PortName.Equals("-1") || string.IsNullOrEmpty(m_PortName))
                {
                    string[] avaliablePorts = SerialPortManager.AvaliablePorts;
                    List<string> testedPorts = new List<string>();

                    foreach (var port in avaliablePorts)
                    {
                        // Ports that SerialPortManager will not reserve are skipped. A reserved
                        // port stays reserved only if the device answered Identify on it;
                        // otherwise it is closed and released before the next port is tried.
                        if (!SerialPortManager.ReservePort(port))
                        {
                            Logger.Debug($"Порт {port} зайнятий, пропускаємо.");
                            continue;
                        }
                        
                        testedPorts.Add(port);

                        try
                        {
                            OpenSerialPort(port);
                            Identify();
                            // The scan stops at the first port that identifies, and its name is
                            // stored so that PortName and later reopening use it.
                            m_PortName = port;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug($"Порт {port}: CashCode не знайдено ({ex.GetType().Name}: {ex.Message}).");
                            ClosePort();
                            SerialPortManager.ReleasePort(port);
                        }
                    }
                    // A successful scan breaks out of the loop with the port still open, so an
                    // open port is the only sign of success here.
                    if (!m_ComPort.IsOpen)
                    {
                        Logger.Error($"Не вдалось знайти CashCode на жодному з портів: [{String.Join(", ", testedPorts.ToArray())}]");
                        throw new ValidatorException(ValidatorStatusCode.CannotFindDevice);
                    }
                }
                else
                {
                    // For a named port, errors are only logged here; the check below turns a port
                    // left closed into CannotFindDevice.
                    try
                    {
                        SerialPortManager.ReservePort(m_PortName);
                        OpenSerialPort(m_PortName);
                        Identify();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        ClosePort();
                        SerialPortManager.ReleasePort(m_PortName);
                    }
                }

                // A failure of Identify after the port opened closes it in the catch above, so
                // this check also covers identification failures.
                if (!m_ComPort.IsOpen)
                {
                    Logger.Error($"Не вдалось відкрити порт ({m_PortName})");
                    throw new ValidatorException(ValidatorStatusCode.CannotFindDevice);
                }
            }
        }

        /// <summary>
        /// Obtains and checks part number and serial number of the device.
        /// </summary>
        public override bool Identify()
        {
            lock (m_ComPort)
            {
                // A one-byte answer means no identification came back. 0xFF throws at once; any
                // other single byte is ACKed and leads to a reset and one retry.
                int nAns = SendIdentificationCommand();
                if (nAns == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF)// ILLEGAL_COMMAND
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                    SendACK();

                    // On a blocked device the retry is skipped and true is returned without
                    // reading the part, serial or asset numbers, so those keep whatever they held
                    // before.
                    if (IsBlocked)
                    {
                        Logger.Warn($"Пристрій заблоковано BlockedState:{BlockedState}. Ідентифікацію пропущено (потрібен Reset), порт {m_ComPort.PortName}.");
                        return true;
                    }

                    // The second identification is sent 1000 ms after the reset, and a one-byte
                    // answer to it throws.
                    Reset();
                    Thread.Sleep(1000);
                    nAns = SendIdentificationCommand();
                    if (nAns == 1)
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }

                // A 34-byte payload is split into 15 bytes of part number, 12 of serial number and
                // 7 of asset number, copied from just after the header. Any other length is ACKed
                // and then rejected.
                if (nAns == 34) // ID len
                {
                    SendACK();

                    // Pinning keeps the array at a fixed address while Marshal.Copy reads through
                    // raw pointers into it; the handle is freed straight after the copies.
                    GCHandle hPinnedArray = GCHandle.Alloc(m_RspBuf, GCHandleType.Pinned);
                    Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR))), m_PartNum, 0, 15);
                    Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)) + 15), m_SerialNum, 0, 12);
                    Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)) + 27), m_AssetNum, 0, 7);
                    hPinnedArray.Free();
                }
                else
                {
                    SendACK();
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }
            }

            return true;
        }

        /// <summary>
        /// Gets availiable bills from the device and saves them into map.
        /// </summary>
        public override void InitializeBillTable()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_GET_BILL_TABLE, null);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int nDataLen = rsp.len - 5;
                // A one-byte answer is always an error: 0xFF throws without an ACK, and any other
                // byte is ACKed first. A usable table is exactly 24 * 5 = 120 payload bytes, and
                // any other length is ACKed and rejected.
                if (nDataLen == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF)
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                    SendACK();
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }
                else
                    if (nDataLen == 24 * 5)
                    {
                        // The ACK goes out once the length is right. The 24 records are then read
                        // one record size apart, starting right after the header, so the record at
                        // position i fills slot i.
                        SendACK();
                        
                        // The map is cleared only after a valid table has arrived, so a failed
                        // request keeps the previous table.
                        m_MapBillTab.Clear();
                        for (int i = 0; i < 24; i++)
                        {
                            CC_BILLTAB_REC rec = (CC_BILLTAB_REC)RawDeserializeEx(m_RspBuf, (Marshal.SizeOf(typeof(CC_RSPHDR)) + Marshal.SizeOf(typeof(CC_BILLTAB_REC)) * i), typeof(CC_BILLTAB_REC));
                            // Slots with a zero denomination are left out of the map, which is
                            // what makes IsBillSupported false for them.
                            if (rec.bDenom != 0)
                            {
                                byte byte_scale = rec.bDenomScale;
                                UInt64 ul_val = rec.bDenom;

                                // The base value is multiplied by ten once per scale step, and
                                // only for scales 1 to 9. A bDenom of 5 with scale 2 gives 500;
                                // scale 0, or 10 and above, leaves it at 5.
                                if (byte_scale > 0 && byte_scale < 10)
                                    for (int nPow = 0; nPow < byte_scale; nPow++)
                                        ul_val *= 10;

                                // New entries start disabled, without escrow and at normal
                                // security; UpdateBillTable or the enable commands later set the
                                // real flags.
                                BillInfo bill = new BillInfo()
                                {
                                    UlDenomination = ul_val,
                                    ValidatorCurrency = GetCurrency(rec.szCountryCode),
                                    BEnabled = false,
                                    BEscrow = false,
                                    BHighSecurity = false,
                                };


                                m_MapBillTab.Add(i, bill);
                            }
                        }
                    }
                    else
                    {
                        SendACK();
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                    }
            }
        }

        /// <summary>
        /// Updates information about the enabled bills.
        /// </summary>
        public override void UpdateBillTable()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_GET_STATUS, null);
                ReadResponse();

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int nDataLen = rsp.len - 5;
                // A one-byte answer is an error, handled as in InitializeBillTable. Payloads of 6
                // or 9 bytes are accepted; any other length is ACKed and rejected.
                if (nDataLen == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF)
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                    SendACK();
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }
                else
                    if (nDataLen == 6 || nDataLen == 9)
                    {
                        SendACK();
                        int nOffset = Marshal.SizeOf(typeof(CC_RSPHDR));
                        // Only the first six payload bytes are read, as a 24-bit enabled mask and
                        // a 24-bit security mask, each most significant byte first. Any escrow
                        // bytes in a 9-byte answer are ignored.
                        int var_status = m_RspBuf[nOffset + 0] << 16 | m_RspBuf[nOffset + 1] << 8 | m_RspBuf[nOffset + 2];
                        int var_security = m_RspBuf[nOffset + 3] << 16 | m_RspBuf[nOffset + 4] << 8 | m_RspBuf[nOffset + 5];
                        // When both masks are zero, nothing in the map changes.
                        if (var_status != 0 || var_security != 0)
                        {
                            // Bit 0 of each mask belongs to slot 0, and both masks shift right
                            // once per slot; a var_status of 0x000005 marks slots 0 and 2 as
                            // enabled. A slot whose two bits are both clear is skipped, so its
                            // stored flags are not set back to false.
                            for (int pos = 0; pos < 24; pos++)
                            {
                                bool bStatusNotZero = ((var_status & 1) != 0);
                                bool bSecurityNotZero = ((var_security & 1) != 0);
                                if ((bStatusNotZero || bSecurityNotZero) && m_MapBillTab.TryGetValue(pos, out BillInfo bill1))
                                {
                                    bill1.BEnabled = bStatusNotZero;
                                    bill1.BHighSecurity = bSecurityNotZero;
                                }
                                var_status >>= 1;
                                var_security >>= 1;
                            }
                        }
                    }
                    else
                    {
                        SendACK();
                        throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                    }
            }
        }
        
        /// <summary>
        /// Sends command to the device.
        /// </summary>
        /// <param name="ccComand">Command code.</param>
        /// <param name="data">Command-specific additional data.</param>
        private void SendCommand(CC_COMMAND ccComand, byte[] data)
        {
            lock (m_ComPort)
            {
                int nDataLen = 0;
                // Null data sends a command with no payload.
                if (data != null)
                    nDataLen = data.Length;

                if (!m_ComPort.IsOpen)
                    throw new ValidatorException(ValidatorStatusCode.EmptyObject);

                // Command codes of 97 and above are refused before anything is written.
                if ((UInt32)ccComand >= 97)
                    throw new ValidatorException(ValidatorStatusCode.EmptyObject);

                // The frame length counts header, payload and the two CRC bytes, and it must fit
                // the one-byte len field. Six bytes of enable data, for example, make a frame of
                // six plus the header size plus two.
                int nLen = nDataLen + Marshal.SizeOf(typeof(CC_CMDHDR)) + 2;
                if (nLen > 255)
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                CC_CMDHDR hdr;
                hdr.sync = 0x02;
                hdr.addr = 0x03;
                hdr.cmd = Convert.ToByte(ccComand);
                hdr.len = Convert.ToByte(nLen);
                // The header is written at the start of m_CmdBuf, and the payload follows right
                // after it.
                RawSerializeEx(hdr, m_CmdBuf, 0);

                if (nDataLen > 0)
                    data.CopyTo(m_CmdBuf, Marshal.SizeOf(typeof(CC_CMDHDR)));

                // The CRC covers header and payload and is written after them as a boxed ushort in
                // machine byte order. The whole nLen bytes then go out in one write.
                RawSerializeEx(GetCrc16(m_CmdBuf, Marshal.SizeOf(typeof(CC_CMDHDR)) + nDataLen), m_CmdBuf, Marshal.SizeOf(typeof(CC_CMDHDR)) + nDataLen);
                WriteToSerialPort(m_CmdBuf, 0, nLen);
            }
        }

        /// <summary>
        /// Reads count bytes from serial port to buffer.
        /// </summary>
        private int ReadFromSerialPort(byte[] buffer, int offset, int count)
        {
            lock (m_ComPort)
            {
                int nRead = 0;
                try
                {
                    // SerialPort.Read may return fewer bytes than requested, so it is called again
                    // until count bytes have arrived. A timeout or any other exception ends the
                    // loop as ReadError, leaving the partial bytes in the buffer.
                    while (nRead != count)
                        nRead += m_ComPort.Read(buffer, offset + nRead, count - nRead);
                }
                catch
                {
                    throw new ValidatorException(ValidatorStatusCode.ReadError);
                }

                return nRead;
            }
        }

        /// <summary>
        /// Writes count bytes at buffer to serial port.
        /// </summary>
        private void WriteToSerialPort(byte[] buffer, int offset, int count)
        {
            lock (m_ComPort)
            {
                try
                {
                    // Any write failure, a timeout included, is reported as CommandNotSupported.
                    m_ComPort.Write(buffer, offset, count);
                }
                catch
                {
                    throw new ValidatorException(ValidatorStatusCode.CommandNotSupported);
                }
            }
        }

        /// <summary>
        /// Reads bytes from device to response buffer and pares them.
        /// </summary>
        private void ReadResponse()
        {
            lock (m_ComPort)
            {
                if (!m_ComPort.IsOpen)
                    throw new ValidatorException(ValidatorStatusCode.EmptyObject);

                // The header is read first because it holds the total frame length, which decides
                // how many bytes follow.
                int nLen = Marshal.SizeOf(typeof(CC_RSPHDR));
                ReadFromSerialPort(m_RspBuf, 0, nLen);

                CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                byte bLen = rsp.len;
                // The length must fit in m_RspBuf and cover at least the header plus the two CRC
                // bytes. Otherwise it throws before the rest of the frame is read.
                if ((bLen > (m_RspBuf.Length)) || (bLen < ((Marshal.SizeOf(typeof(CC_RSPHDR))) + 2)))
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);

                nLen = rsp.len - Marshal.SizeOf(typeof(CC_RSPHDR));
                // The remainder is read right after the header, so the whole frame sits
                // contiguously from index 0 for the CRC check.
                ReadFromSerialPort(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)), nLen);

                // Sync and address are checked only after the full frame has been read, so the
                // bytes counted by len are consumed before the NAK is sent.
                if ((rsp.sync != 0x02) || (rsp.addr != 0x03))
                {
                    SendNAK();
                    throw new ValidatorException(ValidatorStatusCode.CommunicationError);
                }

                // The last two bytes of the frame hold the CRC, and everything before them is
                // checked. BitConverter reads in machine byte order, matching how the send side
                // writes its CRC (Marshal.ReadInt16 on a managed array is not implemented on Mono).
                nLen = rsp.len - 2;
                ushort crc_calc = GetCrc16(m_RspBuf, nLen);
                ushort crc_rcv = BitConverter.ToUInt16(m_RspBuf, nLen);
                if (crc_rcv != crc_calc)
                {
                    SendNAK();
                    throw new ValidatorException(ValidatorStatusCode.CRCError);
                }
            }
        }

        /// <summary>
        /// Sends the fixed acknowledgement frame after a response has been accepted; it throws
        /// EmptyObject if the port is closed.
        /// </summary>
        private void SendACK()
        {
            lock (m_ComPort)
            {
                if (!m_ComPort.IsOpen)
                    throw new ValidatorException(ValidatorStatusCode.EmptyObject);

                byte[] ackCmd = new byte[] {0x02, 0x03, 0x06, 0x00, 0xC2, 0x82};
                WriteToSerialPort(ackCmd, 0, ackCmd.Length);
            }
        }

        /// <summary>
        /// Sends the fixed negative acknowledgement frame, used when a response fails its framing,
        /// CRC or length check.
        /// </summary>
        private void SendNAK()
        {
            lock (m_ComPort)
            {
                if (!m_ComPort.IsOpen)
                    throw new ValidatorException(ValidatorStatusCode.EmptyObject);

                byte[] ackCmd = new byte[] {0x02, 0x03, 0x06, 0xFF, 0xBA, 0x8D};
                WriteToSerialPort(ackCmd, 0, ackCmd.Length);
            }
        }

        /// <summary>
        /// Bitwise CRC-16 with the reflected polynomial 0x8408 and a start value of zero,
        /// processing each byte least significant bit first. Both the sending and the receiving
        /// side run it over everything before the two CRC bytes, and a dataSize of 0 returns 0.
        /// </summary>
        private static ushort GetCrc16(byte[] pvData, int dataSize)
        {
            uint polynomial = 0x8408u;
            uint wCrc = 0x0000;

            for (int index = 0; index < dataSize; ++index)
            {
                wCrc ^= (byte)(pvData[index]);

                for (int bit = 0; bit < 8; ++bit)
                    if ((wCrc & 1) != 0)
                    {
                        wCrc >>= 1;
                        wCrc ^= polynomial;
                    }
                    else
                        wCrc >>= 1;

            }

            return (ushort)wCrc;
        }

        /// <summary>
        /// Copies a struct of anyType out of rawDatas at offset by pinning the array and
        /// marshalling from that address. It returns null when the struct is larger than the whole
        /// array.
        /// </summary>
        private static object RawDeserializeEx(byte[] rawDatas, int offset, Type anyType)
        {
            if (Marshal.SizeOf(anyType) > rawDatas.Length)
                return null;

            IntPtr buffer = IntPtr.Zero;
            GCHandle hPinnedArray = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            buffer = Marshal.UnsafeAddrOfPinnedArrayElement(rawDatas, offset);
            Object retObject = Marshal.PtrToStructure(buffer, anyType);
            hPinnedArray.Free();

            return retObject;
        }

        /// <summary>
        /// Writes anything into rawDatas at offset through a pinned address. If it does not fit,
        /// nothing is written and no error is raised.
        /// </summary>
        private static void RawSerializeEx(Object anything, byte[] rawDatas, int offset)
        {
            if (Marshal.SizeOf(anything) + offset > rawDatas.Length)
                return;

            GCHandle hPinnedArray = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(rawDatas, offset);
            Marshal.StructureToPtr((object)anything, buffer, false);
            hPinnedArray.Free();
        }


        /// <summary>
        /// Sends the identification command and returns the payload length of the answer, leaving
        /// the frame in m_RspBuf for Identify to read. The answer is not ACKed here.
        /// </summary>
        private int SendIdentificationCommand()
        {
            SendCommand(CC_COMMAND.CC_CMD_IDENTIFICATION, null);
            ReadResponse();

            CC_RSPHDR rsp = (CC_RSPHDR)RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
            return rsp.len - 5; 
        }

        #endregion

        #region Thread proc
        /// <summary>
        /// Device polling thread procedure.
        /// </summary>
        private void PollThreadProc()
        {
            // nErrorNumber counts failed polls in a row. bErrorOccurred and bErrorPresented
            // together make the error and recovery events fire once per transition, and
            // bBlockedStatePresented tells whether the blocked state is being substituted.
            int nErrorNumber = 0;
            bool bErrorOccurred = false;
            bool bErrorPresented = false;
            bool bBlockedStatePresented = false;

            ValidatorState prevState = ValidatorState.Unknown;
            byte prevStateData = 0;

            try
            {
                // One reset is tried before polling starts; a failure is only logged, and Reset
                // itself does nothing on a blocked device.
                Reset();
            }
            catch (Exception ex)
            {
                Logger.Error("Reset перед опитуванням не вдався: " + ex.Message, ex);
            }

            Stopwatch stopwatch = new Stopwatch();
            while (true)
            {
                // The first pass waits zero because the stopwatch is not yet running; after that
                // the wait is whatever remains of 200 ms since the last poll began.
                var pollingDelay = GetPollingDelay(stopwatch);
                // Signalling m_ExitEvent ends the thread at the next wait, even in the middle of a
                // pending delay.
                if (m_ExitEvent.WaitOne(pollingDelay, false))
                    break;

                ValidatorState validatorState = ValidatorState.Unknown;
                byte data = 0;
                try
                {
                    // The timer restarts before the poll, so the time spent talking to the device
                    // counts toward the 200 ms.
                    RestartPollingTimer(stopwatch);
                    Poll(ref validatorState, ref data);

                    nErrorNumber = 0;
                    // The flag is on while the current or the previous distinct state is Error, so
                    // it stays on for one poll after the device leaves Error.
                    bErrorOccurred =
                            (validatorState == ValidatorState.Error) ||
                            (prevState == ValidatorState.Error);
                }
                catch
                {
                    // A failed poll leaves bErrorOccurred as it was and validatorState at Unknown,
                    // which then goes through the blocking and change checks below, so a failed
                    // poll can count as a change to Unknown.
                    nErrorNumber++;
                }

                // From the eleventh failure in a row, the port is reopened and the device reset.
                // If that throws, the error flag is raised and the count keeps growing, so every
                // further failed poll tries again.
                if (nErrorNumber > 10)
                {
                    try
                    {
                        OpenSerialPort(m_ComPort.PortName);
                        Reset();
                        nErrorNumber = 0;
                    }
                    catch { bErrorOccurred = true; }
                }

                // Blocking applies only when BlockValidatorOnError is set, and then only once a
                // state from BlockValidatorOnStates has been seen or a BlockedState already
                // exists. The first such state is recorded as BlockedState.
                if (BlockValidatorOnError && (BlockedState != null || BlockValidatorOnStates.Contains(validatorState)))
                {
                    if (BlockedState == null)
                    {
                        BlockedState = validatorState;
                        Logger.Warn($"Блокуємо валідатор на статусі {validatorState}.");
                    }

                    // A state in UnlockValidatorOnStates calls UnlockValidator and clears the
                    // substitution flag. This test comes before substitution, so the unlocking
                    // state itself is reported.
                    if (UnlockValidatorOnStates.Contains(validatorState))
                    {
                        Logger.Warn($"Розблоковуємо валідатор на статусі {validatorState}.");
                        UnlockValidator();
                        bBlockedStatePresented = false;
                    }
                    else if (BlockedState != null)
                    {
                        // Once the flag is set, every polled state is replaced by the blocked one.
                        // Before that, real states pass through until one from
                        // RestoreBlockedAfterStates appears; that state is still reported, and
                        // substitution starts with the next poll.
                        if (bBlockedStatePresented)
                        {
                            validatorState = BlockedState.Value;
                        }
                        else if (RestoreBlockedAfterStates.Contains(validatorState))
                        {
                            Logger.Warn($"Статус {validatorState} на заблокованому валідаторі. Далі віддаємо {BlockedState.Value}.");
                            bBlockedStatePresented = true;
                        }
                    }
                }
                else
                {
                    // The substitution flag is cleared whenever blocking does not apply on this
                    // poll.
                    bBlockedStatePresented = false;
                }

                // ValidatorError is raised only on the poll where the error flag turns on, not on
                // every poll while it stays on.
                if ((bErrorOccurred) && (bErrorOccurred != bErrorPresented))
                {
                    bErrorOccurred = true;
                    ValidatorErrorEventArgs e = new ValidatorErrorEventArgs();
                    if (m_CallEventsAsync)
                        m_AsyncOperation.Post(m_OnValidatorErrorCallback, e);
                    else
                        OnValidatorError(e);
                }

                // When the error flag turns off and the state is Disabled, Initializing is raised
                // as the recovery signal. For any other state the recovery raises no event, though
                // bErrorPresented still clears below.
                if (!bErrorOccurred && bErrorOccurred != bErrorPresented && (validatorState == ValidatorState.Disabled))
                {
                    if (m_CallEventsAsync)
                        m_AsyncOperation.Post(m_OnInitializingCallback, null);
                    else
                        OnInitializing();
                }

                bErrorPresented = bErrorOccurred;

                // Events fire only when the state or the data byte changes. A repeated answer is
                // dropped here, so CheckCassFullNeedReset sees only changes too.
                if ((validatorState == prevState) && (data == prevStateData))
                    continue;

                // Runs before prevState is updated. It may reopen the port and reset the device,
                // but the current state is still dispatched below.
                CheckCassFullNeedReset(validatorState);

                prevState = validatorState;
                prevStateData = data;
                // CurrentState reads this field, so it holds the last changed state, which can be
                // a substituted blocked state or Unknown after a failed poll.
                _mValidatorCurState = validatorState;

                switch (validatorState)
                {
                    case ValidatorState.Power_Up:
                        {
                            // The three power-up states differ only in the two flags passed to
                            // PowerUpEventArgs: (false, false), (true, false) and (false, true).
                            PowerUpEventArgs e = new PowerUpEventArgs(false, false);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPowerUpCallback, e);
                            else
                                OnPowerUp(e);
                        }
                        break;
                    case ValidatorState.Power_Up_With_Bill_In_Validator:
                        {
                            PowerUpEventArgs e = new PowerUpEventArgs(true, false);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPowerUpCallback, e);
                            else
                                OnPowerUp(e);
                        }
                        break;
                    case ValidatorState.Power_Up_With_Bill_In_Stacker:
                        {
                            PowerUpEventArgs e = new PowerUpEventArgs(false, true);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPowerUpCallback, e);
                            else
                                OnPowerUp(e);
                        }
                        break;
                    case ValidatorState.Initialize:
                        {
                            // The table is loaded here only when it is empty, which covers an Open
                            // that could not load it on a blocked device. A failure is logged and
                            // the handler carries on.
                            if (m_MapBillTab.Count == 0){
                                try{
                                    InitializeBillTable();
                                }
                                catch (Exception e){
                                    Logger.Error("Не вдалось отримати таблицю купюр: " + e.Message, e);
                                }
                            }

                            try
                            {
                                // The security mode from settings is applied to every bill, and
                                // the flags are then reread from the device. Initializing is
                                // raised even if either step failed.
                                SetSecurity(settings.ValidatorSettings.SecureMode);
                                UpdateBillTable();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Не вдалось налаштувати купюри: " + ex.Message, ex);
                            }
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnInitializingCallback, null);
                            else
                                OnInitializing();
                        }
                        break;
                    case ValidatorState.Idling:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnIdlingCallback, null);
                        else
                            OnIdling();
                        break;
                    case ValidatorState.Accepting:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
                        else
                            OnAcceptingBill();
                        break;
                    case ValidatorState.Stacking:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnStackingBillCallback, null);
                        else
                            OnStackingBill();
                        break;
                    case ValidatorState.Returning:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnReturningBillCallback, null);
                        else
                            OnReturningBill();
                        break;
                    case ValidatorState.Disabled:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnDisabledCallback, null);
                        else
                            OnDisabled();
                        break;
                    case ValidatorState.Holding:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
                        else
                            OnHoldingBill();
                        break;
                    case ValidatorState.Busy:
                        {
                            // The data byte is multiplied by 100 for BusyEventArgs, so 5 becomes
                            // 500.
                            BusyEventArgs e = new BusyEventArgs((ulong)(data * 100));
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBusyCallback, e);
                            else
                                OnBusy(e);
                        }
                        break;
                    case ValidatorState.Rejecting:
                        {
                            // The data byte is passed as the reject code; GetRejectCodeDescr gives
                            // its text.
                            RejectingBillEventArgs e = new RejectingBillEventArgs((ValidatorRejectCode)data);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnRejectingBillCallback, e);
                            else
                                OnRejectingBill(e);
                        }
                        break;
                    case ValidatorState.Cassette_Full:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                        else
                            OnCassetteFull();
                        break;
                    case ValidatorState.Cassette_Removed:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
                        else
                            OnCassetteRemoved();
                        break;
                    case ValidatorState.Jammed:
                        {
                            // Jammed and Halted both raise BillJammed, with the two flags set the
                            // opposite way round.
                            BillJammedEventArgs e = new BillJammedEventArgs(true, false);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBillJammedCallback, e);
                            else
                                OnBillJammed(e);
                        }
                        break;
                    case ValidatorState.Halted:
                        {
                            BillJammedEventArgs e = new BillJammedEventArgs(false, true);

                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBillJammedCallback, e);
                            else
                                OnBillJammed(e);
                        }
                        break;
                    case ValidatorState.Fraud_Attempt:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnCheatedCallback, null);
                        else
                            OnCheated();
                        break;
                    case ValidatorState.Paused:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnPauseCallback, null);
                        else
                            OnPause();
                        break;
                    case ValidatorState.Failure:
                        {
                            // The data byte is passed as the failure code; GetFailureCodeDescr
                            // gives its text.
                            FailureEventArgs e = new FailureEventArgs((ValidatorFailureCode)data);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnFailureCallback, e);
                            else
                                OnFailure(e);
                        }
                        break;
                    case ValidatorState.Escrow_Position:
                        {
                            // The data byte is the bill index. An index missing from the table is
                            // logged and raises no event.
                            if (!IsBillSupported(data))
                            {
                                Logger.Error($"Невідомий індекс купюри {data} у стані {validatorState}.");
                                break;
                            }
                            // GetBillInfo may divide a denomination above 1000 by 1000 and mark
                            // the bill BFake before it is reported.
                            BillInfo bill = GetBillInfo(data);
                            EscrowBillEventArgs e = new EscrowBillEventArgs(bill.UlDenomination, bill.ValidatorCurrency);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnEscrowBillCallback, e);
                            else
                                OnEscrowBill(e);
                        }
                        break;
                    case ValidatorState.Bill_Stacked:
                        {
                            if (!IsBillSupported(data))
                            {
                                Logger.Error($"Невідомий індекс купюри {data} у стані {validatorState}.");
                                break;
                            }
                            BillInfo bill = GetBillInfo(data);
                            // BFake from GetBillInfo is passed on with the stacked bill, and the
                            // bill type is always Serial.
                            BillStackedEventArgs e = new BillStackedEventArgs(bill.UlDenomination, bill.ValidatorCurrency, BillType.Serial, bill.BFake);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBillStackedCallback, e);
                            else
                                OnBillStacked(e);
                        }
                        break;
                    case ValidatorState.Bill_Returned:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
                        else
                            OnBillReturned();
                        break;
                }
                
            }
        }

        /// <summary>
        /// Returns zero before the first poll; otherwise it returns what remains of
        /// MinimalPollDelay since the last poll started, never below zero. 50 ms elapsed gives a
        /// 150 ms wait, and 250 ms gives 0.
        /// </summary>
        private TimeSpan GetPollingDelay(Stopwatch stopwatch)
        {
            if (!stopwatch.IsRunning)
                return TimeSpan.Zero;
            return TimeSpan.FromMilliseconds(Math.Max(0, MinimalPollDelay - stopwatch.ElapsedMilliseconds));
        }

        /// <summary>
        /// Reset followed by Start clears the elapsed time and begins timing the poll that follows.
        /// </summary>
        private void RestartPollingTimer(Stopwatch stopwatch)
        {
            stopwatch.Reset();
            stopwatch.Start();
        }

        /// <summary>
        /// Walks the list counting Cassette_Full immediately followed by Disabled, and the i++
        /// skips past each matched Disabled. Any other pair sets the count back to zero, so three
        /// pairs must come back to back: CF, D, CF, D, CF, D returns true at i = 4.
        /// </summary>
        private static bool HasThreeConsecutiveSequences(List<ValidatorState> statuses)
        {
            var result = 0;
            for (var i = 0; i < statuses.Count - 1; i++)
            {
                if (statuses[i] == ValidatorState.Cassette_Full && statuses[i + 1] == ValidatorState.Disabled)
                {
                    result++;
                    i++;
                }
                else
                {
                    result = 0;
                }

                if (result == 3) return true;
            }
            return false;
        }

        /// <summary>
        /// Watches for the device switching between Cassette_Full and Disabled and, after three
        /// such pairs in a row, reopens the port and resets the device. It returns true only when
        /// that reset was attempted.
        /// </summary>
        private bool CheckCassFullNeedReset(ValidatorState state)
        {
            // Initialize restarts detection from scratch and never triggers a reset.
            if (state == ValidatorState.Initialize)
            {
                lastStates.Clear();
                _hasCassFull = false;
                return false;
            }

            // With nine entries, the list and the seen flag are dropped before this state is
            // examined, so detection restarts from an empty window.
            if (lastStates.Count == 9)
            {
                lastStates.Clear();
                _hasCassFull = false;
            }

            // Nothing is recorded until the first Cassette_Full. After that only Cassette_Full and
            // Disabled are added, and other states are ignored without clearing the list.
            if (!_hasCassFull && state == ValidatorState.Cassette_Full)
            {
                _hasCassFull = true;
            }

            if (!_hasCassFull || (state != ValidatorState.Disabled && state != ValidatorState.Cassette_Full))
            {
                return false;
            }

            lastStates.Add(state);

            // The pattern is checked only when the list holds exactly eight entries. For example,
            // CF, D, CF, D, CF, D, CF, D contains three pairs in a row and triggers the reset.
            if (lastStates.Count == 8 && HasThreeConsecutiveSequences(lastStates))
            {
                lastStates.Clear();
                Logger.Warn("Куп залип на статусах CassetteFull і Disabled, кидаємо Reset...");
                try
                {
                    // Failures to reopen or reset are swallowed. The list is already cleared, so
                    // counting starts over either way, while the seen flag stays set.
                    OpenSerialPort(m_ComPort.PortName);
                    Reset();
                }
                catch { }
                return true;
            }

            return false;
        }

        #endregion
    }
}
