/*
 * Adapts an MPOST `Acceptor` bill acceptor to the `BaseValidator` contract. The constructor
 * attaches handlers to the acceptor's events, and each handler turns a device event into a
 * callback posted through `m_AsyncOperation`. Several handlers chain by raising acceptor events
 * themselves. Cassette attach, jam clear and pause clear re-raise Connected, whose handler checks
 * the cassette and then raises Disconnected or CashBoxRemoved. A rejection raises Returned, which
 * in turn posts idling. `Open` either opens the configured port or scans ports with `Detect`, then
 * `Identify` records the real port and serial number, a bill left in escrow is stacked, and the
 * device is soft-reset. The bill table `m_MapBillTab` is rebuilt from the acceptor's bill values
 * with 1-based keys, and lookups run under a lock on the acceptor.
 */
namespace Garvifen.Terminal.Devices.Validators.CashFlow
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using BusinessObjects;
    using Interfaces.CashValidator;
    using Interfaces.CashValidator.Enums;
    using Interfaces.CashValidator.Events;
    using Interfaces.DB;
    using Interfaces.Event;
    using Interfaces.Exceptions;
    using log4net;
    using MPOST;
    using SettingsConfig;
    using Utilities;
    using Validators.CashValidator;

    /// <summary>
    /// Класс описывает логику работы банкнотоприемника CashFlowSC
    /// </summary>
    public class CashFlowValidator : BaseValidator
    {
        /// <summary>
        /// The single acceptor instance behind every device command, state query and event in this
        /// class. It is also the lock object that serialises bill-table lookups.
        /// </summary>
        private readonly Acceptor billAcceptor;

        /// <summary>
        /// Handler delegates are created once in the constructor and kept in fields, so the same
        /// instances stay available for detaching them with -= from the acceptor's events.
        /// </summary>
        private readonly PowerUpEventHandler PowerUpDelegate;
        private readonly StackedEventHandler StackedDelegate;
        private readonly ReturnedEventHandler ReturnedDelegate;
        private readonly RejectedEventHandler RejectedDelegate;
        private readonly CashBoxRemovedEventHandler CashBoxRemovedDelegate;
        private readonly JamDetectedEventHandler JamDetectedDelegate;
        private readonly CheatedEventHandler CheatedDelegate;
        private readonly PauseDetectedEventHandler PauseDetectedDelegate;
        private readonly EscrowEventHandler EscrowedDelegate;
        private readonly DisconnectedEventHandler DisconnectedDelegate;
        private readonly ConnectedEventHandler ConnectedDelegate;

        private readonly CashBoxAttachedEventHandler CashBoxAttachedDelegate;
        private readonly PauseClearedEventHandler PauseClearedDelegate;
        private readonly JamClearedEventHandler JamClearedDelegate;
        /// <summary>
        /// Power-up mode passed to every `Acceptor.Open` call, in both `Open` and `Detect`. It is a
        /// public field, so a different mode must be set before `Open` or `Detect` runs.
        /// </summary>
        public PowerUp PupMode;
        private readonly OnFailureEventHandler OnFailureDelegate;
        private readonly StackerFullEventHandler OnStackerFullDelegate;
        /// <summary>
        /// Written only by `Identify`. It stays null until then, and it is set to an empty string
        /// when the device does not report serial-number capability.
        /// </summary>
        public string _serialNumber;

        #region Fields

        private IDBEventManager _eventManager;

        private static readonly ILog log = LogManager.GetLogger("CashFlowValidator");

        #endregion

        #region Propperties

        public IDBEventManager EventManager
        {
            // Resolved lazily on first access and then cached. If the resolver returns null, the
            // next access tries again.
            get { return _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>()); }
        }
        #endregion

        /// <summary>
        /// Default ctor
        /// </summary>
        public CashFlowValidator()
        {
            // Defaults set here mean that a fresh instance auto-detects its port, because `Open`
            // treats the port name "-1" as a request to call `Detect`.
            PupMode = MPOST.PowerUp.A;

            m_PortName = "-1"; // detect port for default
            m_PartNum = null;
            m_SerialNum = null;
            m_CallEventsAsync = true;
            billAcceptor = new Acceptor();

            // регистрация делегатов на события
            ConnectedDelegate = OnInitializing;
            DisconnectedDelegate = OnDisabled;
            EscrowedDelegate = OnEscrowBill;
            StackedDelegate = OnBillStacked;
            ReturnedDelegate = OnBillReturned;
            RejectedDelegate = OnRejectingBill;
            PowerUpDelegate = OnPowerUp;
            CashBoxAttachedDelegate = OnCassetteAttached;
            CashBoxRemovedDelegate = OnCassetteRemoved;
            CheatedDelegate = OnCheated;
            JamDetectedDelegate = OnBillJammed;
            JamClearedDelegate = OnBillCleared;
            PauseDetectedDelegate = OnPause;
            PauseClearedDelegate = OnPauseCleared;
            OnFailureDelegate = OnFailure;
            OnStackerFullDelegate = OnStackerFull;

            // `OnNoResponsed` is attached directly from the method group rather than through a
            // stored delegate field like the other events.
            billAcceptor.OnConnected += ConnectedDelegate;
            billAcceptor.OnDisconnected += DisconnectedDelegate;
            billAcceptor.OnEscrow += EscrowedDelegate;
            billAcceptor.OnStacked += StackedDelegate;
            billAcceptor.OnReturned += ReturnedDelegate;
            billAcceptor.OnRejected += RejectedDelegate;
            billAcceptor.OnPowerUp += PowerUpDelegate;
            billAcceptor.OnCheated += CheatedDelegate;
            billAcceptor.OnCashBoxAttached += CashBoxAttachedDelegate;
            billAcceptor.OnCashBoxRemoved += CashBoxRemovedDelegate;
            billAcceptor.OnJamDetected += JamDetectedDelegate;
            billAcceptor.OnJamCleared += JamClearedDelegate;
            billAcceptor.OnPauseDetected += PauseDetectedDelegate;
            billAcceptor.OnPauseCleared += PauseClearedDelegate;
            billAcceptor.OnFailure +=OnFailureDelegate;
            billAcceptor.OnStackerFull += OnStackerFullDelegate;
            billAcceptor.OnNoResponsed += BillAcceptorOnNoResponsed;
        }

        #region Properties

        [Browsable(false)]
        public override string PartNumber
        {
            // Joins the device-type prefix and the software description, for example "CashFlow X
            // AppPart A1, VarPart V1".
            get { return string.Format(PartNumberInternal + " {0}", SoftwareInfo); }
        }

        protected string PartNumberInternal 
        {
            // The device type is appended only when the acceptor reports `CapDeviceType`.
            // Otherwise the result is "CashFlow " with a trailing space.
            get { return string.Format("CashFlow {0}", billAcceptor.CapDeviceType ? billAcceptor.DeviceType : string.Empty); }
        }

        private string SoftwareInfo 
        {
            get
            {
                // Each part is queried in its own try block, so a failing application query still
                // lets the variant part appear. If both queries fail, the result is empty.
                string str = string.Empty;
                try
                {
                    string currentApp = billAcceptor.ApplicationID;
                    string currentAppParent = billAcceptor.ApplicationPN;
                    // The parent part number is shown before the ID only when the two differ. For
                    // example, PN "P1" with ID "A2" gives "AppPart P1/A2, ", and equal values give
                    // "AppPart A2, ".
                    str = str + @"AppPart " + (currentApp == currentAppParent ? string.Empty : currentAppParent + "/") + currentApp + ", ";
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }

                try
                {
                    string currentVar = billAcceptor.VariantID;
                    string currentVarParent = billAcceptor.VariantPN;

                    str = str + @"VarPart " + (currentVar == currentVarParent ? string.Empty : currentVarParent + "/") + currentVar;
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }

                return str;
            }
        }

        [Browsable(false)]
        public override string SerialNumber
        {
            get 
            { 
                return _serialNumber; 
            }
        }

        [Browsable(false)]
        public override byte[] AssetNumber
        {
            // Returns a newly allocated 14-byte array, all zeros, on every call.
            get { return new byte[14]; }
        }

        public override string ExtraParams
        {
            get
            {
                string extraParams = string.Empty;

                // Reading `BNFState` also refreshes the cached `_mValidatorBNFState`. The result
                // is empty for UNDEF and otherwise looks like "BNF State:BNF_OK;".
                ValidatorBNFState curBNFState = this.BNFState;
                if (curBNFState != Interfaces.CashValidator.Enums.ValidatorBNFState.UNDEF)
                {
                    extraParams += string.Format("BNF State:{0};", curBNFState);
                }
                return extraParams;
            }
        }

        public override string DispalayInfo
        {
            get
            {
                // Port name in parentheses, then a newline and the software description, with the
                // BNF state appended when it is known.
                string result = PartNumberInternal + " (" + PortName + ")\n" + SoftwareInfo;

                ValidatorBNFState curBNFState = this.BNFState;

                if (curBNFState != Interfaces.CashValidator.Enums.ValidatorBNFState.UNDEF)
                {
                    result += string.Format(". BNF State:{0};", curBNFState);
                }

                return result;
            }
        }

        [Browsable(false)]
        public override ValidatorState CurrentState
        {
            get
            {
                var validatorState = ValidatorState.UNDEF;

                // The cassette checks run before the device state is read. A full cassette reports
                // STACKER_OUT even if it is also detached, and a missing cassette hides any device
                // state.
                if (billAcceptor.CashBoxFull)
                {
                    return ValidatorState.STACKER_OUT;
                }
                else if (!billAcceptor.CashBoxAttached)
                {
                    return ValidatorState.STACKER_NULL;
                }

                // Any device state not listed below leaves the result at UNDEF.
                switch (billAcceptor.DeviceState)
                {
                    case State.Accepting:
                        validatorState = ValidatorState.ACCEPTING;
                        break;
                    case State.Connecting:
                        validatorState = ValidatorState.CONNECTING;
                        break;
                    case State.Escrow:
                        validatorState = ValidatorState.ESCROW;
                        break;
                    case State.Failed:
                        validatorState = ValidatorState.FAIL_TO_ACCEPT;
                        break;
                    case State.Idling:
                        // Idling is split on the acceptance flag, so after `Disable` the device
                        // reports DISABLED rather than IDLING.
                        validatorState = (billAcceptor.EnableAcceptance ? ValidatorState.IDLING : ValidatorState.DISABLED);
                        break;
                    case State.Rejected:
                        validatorState = ValidatorState.REJECTED;
                        break;
                    case State.Returned:
                        validatorState = ValidatorState.RETURNED;
                        break;
                    case State.Returning:
                        validatorState = ValidatorState.RETURNING;
                        break;
                    case State.Stacked:
                        validatorState = ValidatorState.STACKED;
                        break;
                    case State.Stacking:
                        validatorState = ValidatorState.STACKING;
                        break;
                    case State.Stalled:
                        validatorState = ValidatorState.FAIL_TO_PROCESS;
                        break;
                }

                return validatorState;
            }
        }

        public override ValidatorBNFState BNFState
        {
            get
            {
                try
                {
                    // With a null acceptor the null-conditional yields null and falls to default,
                    // which gives UNDEF. If the status read throws, the previously cached state is
                    // returned unchanged.
                    switch (billAcceptor?.BNFStatus)
                    {
                        case BNFStatus.NotAttached:
                            _mValidatorBNFState = ValidatorBNFState.SLAVE_ERROR;
                            break;

                        case BNFStatus.Error:
                            _mValidatorBNFState = ValidatorBNFState.BNF_ERROR;
                            break;

                        case BNFStatus.OK:
                            _mValidatorBNFState = ValidatorBNFState.BNF_OK;
                            break;

                        default:
                            _mValidatorBNFState = ValidatorBNFState.UNDEF;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                
                return _mValidatorBNFState;
            }
        }

        public override int MaxBillIndex
        {
            // Bill lookups below reject any index of 24 or more, and the bill table's keys start
            // at 1.
            get { return 23; }
        }

        public override bool IsOpen
        {
            get { return billAcceptor != null && billAcceptor.Connected; }
        }

        #endregion

        #region Validator types

        public override Validators ValidatorType
        {
            get { return Validators.CashFlow; }
        }

        #endregion

        /// <summary>
        /// COM порт валидатора
        /// </summary>
        [DefaultValue("-1")]
        public override string PortName
        {
            set { m_PortName = value; }
            get { return m_PortName; }
        }

        
        #region Delegates

        private void OnPowerUp(object sender, EventArgs e)
        {
            // Posts power-up with both flags false, whatever the device reported.
            var arg = new PowerUpEventArgs(false, false);
            m_AsyncOperation.Post(m_OnPowerUpCallback, arg);
        }
        
        private void OnInitializing(object sender, EventArgs e)
        {
            // Runs on every Connected event and reapplies secure mode from the current settings
            // each time.
            var settingsManager = DependencyManager.Resolve<SettingsManager>();
            var settings = settingsManager.Settings;
            billAcceptor.EnableSecureMode(settings.ValidatorSettings.SecureMode);
            if (billAcceptor.CashBoxAttached)
            {
                // A full cassette is reported through the parameterless `OnCassetteFull`, and no
                // initialising or disabled notification follows.
                if (billAcceptor.CashBoxFull)
                {
                    OnCassetteFull();
                    return;
                }
                else
                {
                    // The initializing callback is queued before Disconnected is raised.
                    // `OnDisabled` then queues the disabled callback, so listeners see
                    // initializing first and disabled second.
                    m_AsyncOperation.Post(m_OnInitializingCallback, null);
                    billAcceptor.RaiseDisconnectedEvent();
                }
            }
            else
                billAcceptor.RaiseCashBoxRemovedEvent();
        }

        public override void OnInitializing()
        {
            // Rebuilds the bill table from the device before the base initialisation runs.
            // `UpdateBillTable` does nothing in this class.
            InitializeBillTable();
            UpdateBillTable();

            base.OnInitializing();
        }

        /// <summary>
        /// Posts the idling callback with no arguments. The accepting, returning, holding, busy,
        /// cassette-full and stacking handlers below follow the same pattern.
        /// </summary>
        public void OnIdling(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnIdlingCallback, null);
        }

        public void OnAcceptingBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
        }

        public void OnReturningBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnReturningBillCallback, null);
        }

        public void OnHoldingBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
        }

        private void OnDisabled(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnDisabledCallback, null);
        }

        public override void OnDisabled()
        {
            // A full cassette is reported before the base disabled handling.
            if (billAcceptor.CashBoxFull)
            {
                OnCassetteFull();
            }

            base.OnDisabled();
        }

        public void OnBusy(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnBusyCallback, null);
        }

        private void OnRejectingBill(object sender, EventArgs e)
        {
            // Every rejection is reported as OPERATION_ERROR regardless of cause. Raising Returned
            // afterwards makes `OnBillReturned` post the returned and idling callbacks.
            var rejectingBillArgs = new RejectingBillEventArgs(ValidatorRejectCode.OPERATION_ERROR);
            m_AsyncOperation.Post(m_OnRejectingBillCallback, rejectingBillArgs);
            billAcceptor.RaiseReturnedEvent();
        }

        public void OnCassetteFull(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
        }

        private void OnCassetteRemoved(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
        }

        private void OnCassetteAttached(object sender, EventArgs e)
        {
            // Re-raising Connected reruns the secure-mode and cassette checks in the Connected
            // handler. The jam-cleared and pause-cleared handlers below recover the same way.
            billAcceptor.RaiseConnectedEvent();
        }

        private void OnBillJammed(object sender, EventArgs e)
        {
            var _arg = new BillJammedEventArgs(true, false);
            m_AsyncOperation.Post(m_OnBillJammedCallback, _arg);
        }

        private void OnBillCleared(object sender, EventArgs e)
        {
            billAcceptor.RaiseConnectedEvent();
        }

        private void OnCheated(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCheatedCallback, null);
        }

        private void OnPause(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnPauseCallback, null);
        }

        private void OnPauseCleared(object sender, EventArgs e)
        {
            billAcceptor.RaiseConnectedEvent();
        }

        private void OnBillReturned(object sender, EventArgs e)
        {
            // The returned callback is queued ahead of the idling one, so listeners see the return
            // before acceptance resumes.
            m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
            // переводим в режим прямного приема купюр
            m_AsyncOperation.Post(m_OnIdlingCallback, null);
        }

        private void OnBillStacked(object sender, EventArgs e)
        {
            // `BillInfo` is read when the event fires, from the acceptor's current bill. With no
            // bill or a zero value, the arguments carry a default `BillInfo`'s denomination and
            // currency.
            var _arg = new BillStackedEventArgs(BillInfo.UlDenomination, BillInfo.ValidatorCurrency, BillType.Banknote, false);
            m_AsyncOperation.Post(m_OnBillStackedCallback, _arg);
        }

        private void OnEscrowBill(object sender, EventArgs e)
        {
            // When there is room, accepting is posted before escrow with the bill's denomination
            // and currency. `BillInfo` is looked up again for the escrow arguments.
            if (!billAcceptor.CashBoxFull)
            {
                m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
                var _arg = new EscrowBillEventArgs(BillInfo.UlDenomination, BillInfo.ValidatorCurrency);
                m_AsyncOperation.Post(m_OnEscrowBillCallback, _arg);
            }
            else
            {
                // With a full cassette the bill is handed back to the customer instead of being
                // offered in escrow.
                m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                billAcceptor.EscrowReturn();
            }
        }

        public void OnStackingBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnStackingBillCallback, null);
        }

        public void OnFailure(object sender, EventArgs e)
        {
            // The original event arguments are passed through unchanged as the callback payload.
            m_AsyncOperation.Post(m_OnFailureCallback, e);       
        }

        public void OnStackerFull(object sender, EventArgs e)
        {
            // Uses the same callback as the full-cassette branch of `OnEscrowBill`, but passes the
            // event arguments where that branch passes null.
            m_AsyncOperation.Post(m_OnCassetteFullCallback, e);
        }

        public void BillAcceptorOnNoResponsed(object sender, EventArgs e)
        {
            // Reports a lack of response as a validator error with empty error arguments.
            m_AsyncOperation.Post(m_OnValidatorErrorCallback, new ValidatorErrorEventArgs());
        }
        #endregion

        #region Methods

        /// <summary>
        /// Открывает соединение с устройством по последовательному порту
        /// </summary>
        public override void Open()
        {
            //Если порт уже открыт - возвращаемся
            if (IsOpen)
                return;

            //If port number=-1 -- auto detect port
            if (PortName == "-1")
                Detect();
            else
                billAcceptor.Open(PortName, PupMode);

            // Both paths converge here. `Detect` already throws when it finds nothing, so this
            // check mainly covers a failed open of an explicitly named port.
            if (!IsOpen)
                throw new ValidatorException(ValidatorStatusCode.E_FAIL_TO_OPEN_PORT);

            // Replaces the port name with the one the acceptor actually opened, and records the
            // serial number.
            Identify();

            // пытаемся определить запущено ли устройство до вызова
            if (billAcceptor.DeviceState == State.Escrow)
            {
                log.Info("Обнаружена купюра в купюроприемнике, посылаем сигнал на укладывание в стекер.");

                try
                {
                    // Logging failures are caught so that the escrowed bill is still stacked.
                    EventManager?.AddToEventLog(EventSource.Validator, EventCode.ValidatorEscrow);
                }
                catch (Exception ex)
                {
                    log.Error("Помилка при додаванні події ValidatorEscrow.", ex);
                }

                StackBill();
            }

            // The soft reset runs on every successful open, after any escrowed bill has been
            // stacked.
            billAcceptor.SoftReset();
        }

        /// <summary>
        /// Закрывает соединение с устройством
        /// </summary>
        public override void Close()
        {
            if (IsOpen)
            {
                // Only an open connection is closed, followed by a fixed one-second block of the
                // calling thread.
                billAcceptor.Close();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Посылает устройству команду "reset"
        /// </summary>
        public override void Reset()
        {
            billAcceptor.SoftReset();
        }

        /// <summary>
        /// Disable Hardware
        /// </summary>
        public override void Disable()
        {
                // Acts only when acceptance is currently on, so repeated calls post the disabled
                // callback once.
                if (billAcceptor.EnableAcceptance != false)
                {
                    billAcceptor.EnableAcceptance = false;
                    m_AsyncOperation.Post(m_OnDisabledCallback, null);
                }
        }

        public override void Enable(bool bEscrow)
        {
            // The argument becomes the acceptance flag. `Enable(false)` therefore turns acceptance
            // off without posting the disabled callback, and idling is posted only on a change to
            // true.
            if (billAcceptor.EnableAcceptance != bEscrow)
            {
                billAcceptor.EnableAcceptance = bEscrow;
                if (billAcceptor.EnableAcceptance)
                    m_AsyncOperation.Post(m_OnIdlingCallback, null);
            }
        }

        public override void StackBill()
        {
            // Sends the bill held in escrow on to the cassette. `Open` uses this for a bill it
            // finds left in escrow.
            billAcceptor.EscrowStack();
        }

        public override void ReturnBill()
        {
            // Hands the escrowed bill back to the customer. `OnEscrowBill` does the same directly
            // when the cassette is full.
            billAcceptor.EscrowReturn();
        }

        public override void HoldBill()
        {
        }

        #region Extra methods

        public override bool IsBillSupported(int index)
        {
            // The index must be below 24 and present in the table. Negative indices pass the first
            // check but are never keys, because keys start at 1.
            lock (billAcceptor)
            {
                return index < 24 && m_MapBillTab.ContainsKey(index);
            }
        }

        public override BillInfo GetBillInfo(int index)
        {
            lock (billAcceptor)
            {
                // 24 is the value `GetBillIndex` returns when nothing matches, so an unknown
                // denomination ends up throwing here.
                if (index >= 24)
                    throw new ValidatorException(ValidatorStatusCode.E_WRONG_BILL_INDEX);

                if (!m_MapBillTab.ContainsKey(index))
                    throw new ValidatorException(ValidatorStatusCode.E_WRONG_BILL_INDEX);

                BillInfo _parms;
                // The key was checked above, so this lookup always finds it.
                m_MapBillTab.TryGetValue(index, out _parms);
                return _parms;
            }
        }

        /// <summary>
        /// Return current bill
        /// </summary>
        public BillInfo BillInfo
        {
            get
            {
                // A missing bill or a zero value yields an empty `BillInfo` without any table
                // lookup. Otherwise a denomination missing from the table throws through
                // `GetBillInfo`.
                Bill b = billAcceptor.Bill;
                if (b!=null && b.Value != 0)
                {
                    return GetBillInfo((ulong)b.Value, GetCurrency(b.Country));
                }
                return new BillInfo();
            }
        }

        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            lock (billAcceptor)
            {
                // `GetBillInfo(int)` takes the same lock again, and `Monitor` locks are reentrant
                // on one thread, so this does not deadlock.
                int index = GetBillIndex(ulDenom, validatorCurrency);
                return GetBillInfo(index);
            }
        }

        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            // Codes not listed below keep the "Unknown error" text.
            string error = "Unknown error";
            switch (code)
            {
                case ValidatorRejectCode.INSERTION_ERROR:
                    error = "Insertion error";
                    break;

                case ValidatorRejectCode.DIELECTRIC_ERROR:
                    error = "Dielectric error";
                    break;

                case ValidatorRejectCode.PREVIOSLY_INSERTED_ERROR:
                    error = "Previously inserted bill remains in head";
                    break;

                case ValidatorRejectCode.COMPENSATION_ERROR:
                    error = "Compensation error/multiplying factor error";
                    break;

                case ValidatorRejectCode.BILL_TRANSPORT_ERROR:
                    error = "Bill transport error";
                    break;

                case ValidatorRejectCode.IDENTIFICATION_ERROR:
                    error = "Identification error";
                    break;

                case ValidatorRejectCode.VERIFICATION_ERROR:
                    error = "Verification error";
                    break;

                case ValidatorRejectCode.OPTIC_ERROR:
                    error = "Optic Sensor error";
                    break;

                case ValidatorRejectCode.INHIBIT_RETURN_ERROR:
                    error = "Return by \"inhibit denomination\" error";
                    break;

                case ValidatorRejectCode.CAPACITANCE_ERROR:
                    error = "Capacitance error";
                    break;

                case ValidatorRejectCode.OPERATION_ERROR:
                    error = "Operation error";
                    break;

                case ValidatorRejectCode.LENGTH_ERROR:
                    error = "Length error";
                    break;

                case ValidatorRejectCode.UV_SECURITY:
                    error = "Banknote UV properties do not meet the predefined criteria";
                    break;

                case ValidatorRejectCode.BARCODE_NOT_READ:
                    error = "Bill taken was treated as a barcode but no reliable data can be read from it";
                    break;

                case ValidatorRejectCode.BARCODE_INCONSISTENT:
                    error = "Barcode data was read (at list partially) but is inconsistent";
                    break;

                case ValidatorRejectCode.NO_SYNC:
                    error = "Barcode was not read as no synchronization was established";
                    break;

                case ValidatorRejectCode.TRAILING_CORRUPT:
                    error = "Barcode was read but trailing data is corrupt";
                    break;
            }

            return error;
        }

        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            // Failure codes not listed below keep the "Unknown error" text.
            string error = "Unknown error";
            switch (code)
            {
                case ValidatorFailureCode.DROP_CASSETTE_MOTOR:
                    error = "Drop Cassette Motor failure";
                    break;

                case ValidatorFailureCode.TRANSPORT_SPEED_MOTOR:
                    error = "Transport Motor Speed failure";
                    break;

                case ValidatorFailureCode.TRANSPORT_MOTOR:
                    error = "Transport Motor failure";
                    break;

                case ValidatorFailureCode.ALIGNING_MOTOR:
                    error = "Aligning Motor failure";
                    break;

                case ValidatorFailureCode.INITIAL_CASSETTE_STATUS:
                    error = "Initial Cassette Status failure";
                    break;

                case ValidatorFailureCode.OPTIC_CANNOT_PROCESS:
                    error = "One of the optic sensors has failed to provide its response";
                    break;

                case ValidatorFailureCode.INDUCTION_SENSOR_NOT_READY:
                    error = "Inductive sensor failed to respond";
                    break;

                case ValidatorFailureCode.CAPACITANCE_SENSOR_NOT_READY:
                    error = "Capacitance sensor failed to respond";
                    break;
            }

            return error;
        }

        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // 24 means "not found". The first entry in dictionary enumeration order whose
            // denomination matches, and whose currency matches or is accepted by ALL_CURRENCY,
            // wins. For example, 100 stored at key 5 gives 5, and an absent 7 gives 24.
            var num = 24;
            foreach (var pair in m_MapBillTab)
            {
                if (pair.Value.UlDenomination == ulDenom)
                {
                    if (validatorCurrency == ValidatorCurrency.ALL_CURRENCY
                        || pair.Value.ValidatorCurrency == validatorCurrency)
                    {
                        num = pair.Key;
                        break;
                    }
                }
            }

            return num;
        }

        public ValidatorCurrency GetCurrency(string countryCode)
        {
            var monetaryType = ValidatorCurrency.CURRENCY_UNDEFINED;

            // Matching is case-insensitive through `ToUpper`. Both "UAH" and "UKR" map to hryvnia,
            // "USA" maps to dollars, and anything else gives CURRENCY_UNDEFINED.
            switch (countryCode.ToUpper())
            {
                case "UAH":
                case "UKR":
                    monetaryType = ValidatorCurrency.CURRENCY_UAH;
                    break;

                case "RUS":
                    monetaryType = ValidatorCurrency.CURRENCY_RUR;
                    break;

                case "USA":
                    monetaryType = ValidatorCurrency.CURRENCY_USD;
                    break;

                case "EUR":
                    monetaryType = ValidatorCurrency.CURRENCY_EUR;
                    break;
            }
            return monetaryType;
        }

        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            // The character array is converted to a string and handled by the string overload.
            string code = new string(countryCode);
            return GetCurrency(code);
        }

        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {
        }

        public override void Detect()
        {
            // Resets the port name first and never sets it to the detected port. `Identify`,
            // called after `Detect` in `Open`, copies the real port name from the acceptor.
            PortName = "-1";
            var ports = SerialPortManager.AvaliablePorts;

            foreach (var portName in ports)
            {
                // Ports that cannot be reserved are skipped. The first port that opens stays
                // reserved and ends the scan, and each failed port is released and closed again.
                if (SerialPortManager.ReservePort(portName))
                {
                    billAcceptor.Open(portName, PupMode);
                    if (IsOpen)
                    {
                        break;
                    }
                    else
                    {
                        SerialPortManager.ReleasePort(portName);
                        billAcceptor.Close();
                    }
                }
            }

            if (!IsOpen)
            {
                // Reached when no available port could be reserved and opened.
                throw new ValidatorException(ValidatorStatusCode.E_FAIL_TO_OPEN_PORT);
            }
        }

        /// <summary>
        /// Attempts to identify the DEVICE_TYPE at this particular port.
        /// </summary>
        public override bool Identify()
        {
            // Always returns true. The port name comes from the acceptor, so after auto-detection
            // it holds the port actually in use.
            PortName = billAcceptor.DevicePortName;

            // The serial number is read only when the device reports that it supports it;
            // otherwise an empty string is stored.
            string sn=(billAcceptor.CapDeviceSerialNumber?billAcceptor.DeviceSerialNumber:string.Empty);
            _serialNumber = sn;

            return true;
        }

        /// <summary>
        /// Re-read the bill table data.
        /// </summary>
        public override void InitializeBillTable()
        {
            var arrBillValues = billAcceptor.BillValues;
            var arrBillValueEnables = billAcceptor.BillValueEnables;

            // The table is cleared even when the acceptor returns no values, leaving it empty.
            m_MapBillTab.Clear();

            if (arrBillValues != null)
            {
                if (arrBillValueEnables != null)
                {
                    // The enables array is indexed with the same i as the values, so it must be at
                    // least as long. Key i + 1 makes the first device value key 1, and escrow and
                    // high-security flags are false for every entry.
                    for (int i = 0; i < arrBillValues.Length; i++)
                    {
                        m_MapBillTab.Add(
                          i + 1,
                          new BillInfo
                          {
                              BEnabled = arrBillValueEnables[i],
                              UlDenomination = (ulong)arrBillValues[i].Value,
                              ValidatorCurrency = GetCurrency(arrBillValues[i].Country),
                              BEscrow = false,
                              BHighSecurity = false
                          }
                          );
                    }
                }
            }
        }

        public override void UpdateBillTable()
        {
        }

        /// <summary>
        /// Освобождает связанные помощью COM-порта ресурсы
        /// </summary>
        public override void Dispose()
        {
            // Unlike `Close`, this closes without checking `IsOpen` and without the one-second
            // wait, then releases the port under the current port name, which after auto-detection
            // is the reserved one.
            billAcceptor.Close();

            // освобождаем порт
            SerialPortManager.ReleasePort(PortName);
        }

        #endregion

        #endregion
    }
}
