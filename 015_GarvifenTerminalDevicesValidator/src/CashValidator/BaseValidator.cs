/*
 * Shared base for bill validators that talk over a serial port. It holds port settings, exchange
 * buffers, the bill table and the current state, and leaves the device protocol to derived types
 * through abstract members. Each public event has a virtual On... method that raises it. A
 * matching SendOrPostCallback field and ...Callback method let an event be posted through
 * m_AsyncOperation to the context captured at construction: the callback unpacks the argument and
 * calls the On... method. A blocked state is kept in local storage through BlockedState, and
 * UnlockValidator clears it and reopens the port. Dispose stops the poll thread through
 * m_ExitEvent, closes and releases the port, and resets buffers and state so that Open can be
 * called again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using LocalStorage;
using StorageMembers = LocalStorage.StorageMembers;
using log4net;
using SettingsConfig;
using SettingsConfig.Sections;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Exceptions;
using Interfaces.CashValidator.Objects;
using Garvifen.BusinessObjects;
using Utilities;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    /// <summary>
    /// Abstract, so only derived validator types are created. Payout, routing and display members
    /// have do-nothing or "not supported" defaults that derived types may override.
    /// </summary>
    public abstract class BaseValidator : IDisposable, ICashValidator, IBaseCashValidator
    {
        #region Private fields

        /// <summary>
        /// Static logger shared by every validator instance. DispalayInfo, ReInitialization and
        /// UnlockValidator write to it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger($"{nameof(BaseValidator)}");

        /// <summary>
        /// Filled on first read of the Settings property and reused after that. While it is still
        /// null, each read asks DependencyManager again.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// IsReceivingMoney, and through it IsBusy, is true only when CurrentState is in this set.
        /// The raw value 128 is listed as a member together with the named states.
        /// </summary>
        private static readonly HashSet<ValidatorState> ReceivingStates = new HashSet<ValidatorState>
        {
            ValidatorState.StackingBill,
            ValidatorState.RejectingBill,
            ValidatorState.AcceptingBill,
            ValidatorState.HoldingBill,
            (ValidatorState) 128,
            ValidatorState.Busy,
            ValidatorState.ReturningBill
        };

        #endregion Private fields

        #region Protected fields

        /// <summary>
        /// IsBlocked is true only when the stored BlockedState is one of these three states and the
        /// BlockValidatorOnError setting is on.
        /// </summary>
        protected static readonly HashSet<ValidatorState> BlockValidatorOnStates = new HashSet<ValidatorState>
        {
            ValidatorState.CassetteFull,
            ValidatorState.CassetteJammed,
            ValidatorState.BillJammed
        };

        /// <summary>
        /// Protected state set offered to derived types, next to BlockValidatorOnStates. It holds
        /// the cassette-removed, initializing and power-up states.
        /// </summary>
        protected static readonly HashSet<ValidatorState> UnlockValidatorOnStates = new HashSet<ValidatorState>
        {
            ValidatorState.CassetteRemoved,
            ValidatorState.Initializing,
            ValidatorState.PowerUp
        };

        /// <summary>
        /// Protected state set for derived types. It holds the two power-up states that report a
        /// bill still inside the device.
        /// </summary>
        protected static readonly HashSet<ValidatorState> RestoreBlockedAfterStates = new HashSet<ValidatorState>
        {
            ValidatorState.PowerUpWithBillInValidator,
            ValidatorState.PowerUpWithBillInStacker
        };

        /// <summary>
        /// Com-порт валідатора
        /// </summary>
        protected SerialPort m_ComPort;
        /// <summary>
        /// Швидкість обміну даними, біт/с
        /// </summary>
        protected int m_BaudRate;
        /// <summary>
        /// Назва порту (COM1, COM2, ...)
        /// </summary>
        protected string m_PortName;
        /// <summary>
        /// Період очікування відповіді від валідатора, мілісекунди
        /// </summary>
        protected int m_ReadTimeout;
        /// <summary>
        /// Період очікування результатів передачі команди, мілісекунди
        /// </summary>
        protected int m_WriteTimeout;
        /// <summary>
        /// Буфер передачі
        /// </summary>
        protected byte[] m_CmdBuf;
        /// <summary>
        /// Буфер прийому
        /// </summary>
        protected byte[] m_RspBuf;
        /// <summary>
        /// Part number
        /// </summary>
        protected byte[] m_PartNum;
        /// <summary>
        /// Serial number
        /// </summary>
        protected byte[] m_SerialNum;
        /// <summary>
        /// Asset number
        /// </summary>
        protected byte[] m_AssetNum;
        /// <summary>
        /// Стан валідатора
        /// </summary>
        protected ValidatorState _mValidatorCurState;
        /// <summary>
        /// Стан підтримки купюроприймача
        /// </summary>
        protected ValidatorBNFState _mValidatorBNFState;

        /// <summary>
        /// Таблиця купюр
        /// </summary>
        protected readonly Dictionary<int, BillInfo> m_MapBillTab;

        /// <summary>
        /// Максимально можлливий розмір буфера обміну
        /// </summary>
        protected const int m_MaxBufLen = 255;
        protected const int m_MaxTabSize = 24;

        /// <summary>
        /// Ввімкнення подієї асінхронно (для застосунків Windows) або ні
        /// </summary>
        protected bool m_CallEventsAsync;
        /// <summary>
        /// Опитування валідатора 
        /// </summary>
        protected Thread m_PollThread;
        /// <summary>
        /// Manual-reset event that Dispose sets to tell the poll thread to finish. It stays
        /// signalled until Dispose resets it after Join.
        /// </summary>
        protected readonly ManualResetEvent m_ExitEvent;

        /// <summary>
        /// Маршалінг викликів подій з опитувального потоку до головного потоку (потоку додатку)
        /// </summary>
        protected readonly AsyncOperation m_AsyncOperation;
        /// <summary>
        /// Each callback delegate is created once in the constructor and reused on every Post. Each
        /// one points at the ...Callback method of the same event, which casts the object argument
        /// to that event's args type.
        /// </summary>
        protected readonly SendOrPostCallback m_OnPowerUpCallback;
        protected readonly SendOrPostCallback m_OnInitializingCallback;
        protected readonly SendOrPostCallback m_OnIdlingCallback;
        protected readonly SendOrPostCallback m_OnAcceptingBillCallback;
        protected readonly SendOrPostCallback m_OnStackingBillCallback;
        protected readonly SendOrPostCallback m_OnReturningBillCallback;
        protected readonly SendOrPostCallback m_OnHoldingBillCallback;
        protected readonly SendOrPostCallback m_OnDisabledCallback;
        protected readonly SendOrPostCallback m_OnBusyCallback;
        protected readonly SendOrPostCallback m_OnRejectingBillCallback;
        protected readonly SendOrPostCallback m_OnCassetteFullCallback;
        protected readonly SendOrPostCallback m_OnCassetteRemovedCallback;
        protected readonly SendOrPostCallback m_OnBillJammedCallback;
        protected readonly SendOrPostCallback m_OnCheatedCallback;
        protected readonly SendOrPostCallback m_OnPauseCallback;
        protected readonly SendOrPostCallback m_OnFailureCallback;
        protected readonly SendOrPostCallback m_OnEscrowBillCallback;
        protected readonly SendOrPostCallback m_OnBillStackedCallback;
        /// <summary>
        /// Bound to OnBillTransferedToStackerCllback, which passes its argument on as
        /// BillTransferedToStackerEventArgs.
        /// </summary>
        protected readonly SendOrPostCallback m_OnBillTransferedToStackerback;
        protected readonly SendOrPostCallback m_OnBillReturnedCallback;
        protected readonly SendOrPostCallback m_OnValidatorErrorCallback;
        protected readonly SendOrPostCallback m_OnBillDispensedCallback;
        protected readonly SendOrPostCallback m_OnBillDispensingCallback;
        protected readonly SendOrPostCallback m_OnFloatedCallback;
        protected readonly SendOrPostCallback m_OnFloatingCallback;
        protected readonly SendOrPostCallback m_OnEmptyingCallback;
        protected readonly SendOrPostCallback m_OnEmptiedCallback;
        protected readonly SendOrPostCallback m_OnSmartEmptyingCallback;
        protected readonly SendOrPostCallback m_OnSmartEmptiedCallback;
        protected readonly SendOrPostCallback m_OnHopperJammedCallback;
        protected readonly SendOrPostCallback m_OnIncompleteFloatCallback;
        /// <summary>
        /// Bound to OnIncompletePatoutCallback, which raises IncompletePayout.
        /// </summary>
        protected readonly SendOrPostCallback m_OnIncompletePayoutCallback;
        protected readonly SendOrPostCallback m_OnNoteHeldInBezelCallback;
        protected readonly SendOrPostCallback m_OnNoteStoredCallback;
        protected readonly SendOrPostCallback m_OnJamRecoveryCallback;
        protected readonly SendOrPostCallback m_OnErrorDuringPayoutCallback;
        protected readonly SendOrPostCallback m_OnNoteIntoStoreAtResetCallback;
        protected readonly SendOrPostCallback m_OnNoteIntoStackerAtResetCallback;
        protected readonly SendOrPostCallback m_OnNoteDispensedAtResetCallback;
        protected readonly SendOrPostCallback m_OnPayoutHaltedCallback;
        protected readonly SendOrPostCallback m_OnResetedCallback;
        /// <summary>
        /// The only callback posted from this class, by CallOnVlaidatorBlocked, always with a null
        /// argument.
        /// </summary>
        protected readonly SendOrPostCallback m_OnVlaidatorBlockedCallback;

        #endregion Protected fields

        #region Public properties

        /// <summary>
        /// Part number
        /// </summary>
        public abstract string PartNumber { get; }
        /// <summary>
        /// Serial number
        /// </summary>
        public abstract string SerialNumber { get; }
        /// <summary>
        /// Asset number
        /// </summary>
        public abstract byte[] AssetNumber { get; }
        /// <summary>
        /// Стан валідатора
        /// </summary>
        public abstract ValidatorState CurrentState { get; }
        /// <summary>
        /// Максимальний можливий індекс купюри в таблиці
        /// </summary>
        public abstract int MaxBillIndex { get; }
        /// <summary>
        /// Dispose and ClosePort act only while this is true. A derived type's answer therefore
        /// decides whether closing does anything.
        /// </summary>
        public abstract bool IsOpen { get; }
        /// <summary>
        /// InHoldingState compares this with X2RC to decide whether state 128 also counts as
        /// holding a bill.
        /// </summary>
        public abstract Interfaces.CashValidator.Enums.Validators ValidatorType { get; }
        /// <summary>
        /// Dispose passes this name to SerialPortManager.ReleasePort after the port is closed.
        /// DispalayInfo shows it in parentheses.
        /// </summary>
        public abstract string PortName { get; set; }

        #endregion Public properties

        #region Protected properties

        /// <summary>
        /// Налаштування
        /// </summary>
        protected Settings Settings =>
            _settings ?? (_settings = DependencyManager.Resolve<SettingsManager>()?.Settings);

        /// <summary>
        /// Налаштування валідаторів
        /// </summary>
        protected ValidatorSettings ValidatorSettings => Settings?.ValidatorSettings;

        /// <summary>
        /// Static, so every instance shares one StorageManager once it has been resolved.
        /// </summary>
        private static StorageManager _storageManager;

        /// <summary>
        /// Resolved on first access. If DependencyManager returns null, the field stays null and
        /// the next access tries again.
        /// </summary>
        protected static StorageManager StorageManager => 
            _storageManager ?? (_storageManager = DependencyManager.Resolve<StorageManager>());

        /// <summary>
        /// Reads StorageManager.Storage with plain member access, so both must be available
        /// whenever BlockedState touches storage. Only a null ValidatorData itself is covered by
        /// the ?. calls in BlockedState.
        /// </summary>
        protected StorageMembers.ValidatorData StorageData => StorageManager.Storage.ValidatorData;

        /// <summary>
        /// Created unsignalled. Because it is an AutoResetEvent, each Set releases one waiting
        /// thread and then resets by itself.
        /// </summary>
        public AutoResetEvent ChangePollStatusOnIdling { get; } = new AutoResetEvent(false);

        #endregion Protected properties

        #region Public constructor

        /// <summary>
        /// Sets defaults only and does not open the port. Open, in the derived type, must configure
        /// and open m_ComPort.
        /// </summary>
        protected BaseValidator()
        {
            m_BaudRate  = 9600;             // швидкість обміну, біт/с
            m_PortName  = "-1";             // номер порта (-1 - автоопределение)
            m_ReadTimeout = 2000;           // таймаут приема
            m_WriteTimeout = 2000;          // таймаут передачи
                
            // None marks "no state read yet". Dispose puts the state back to this value.
            _mValidatorCurState = ValidatorState.None;

            // Both exchange buffers are m_MaxBufLen (255) bytes. Dispose reallocates them at the
            // same size.
            m_CmdBuf = new byte[m_MaxBufLen];
            m_RspBuf = new byte[m_MaxBufLen];
            // Identification buffers of 16, 14 and 7 bytes. Dispose reallocates the same sizes, so
            // the two places must change together.
            m_PartNum = new byte[16];
            m_SerialNum = new byte[14];
            m_AssetNum = new byte[7];

            // When true, CallOnVlaidatorBlocked posts through m_AsyncOperation instead of raising
            // the event on the calling thread.
            m_CallEventsAsync = true;
            m_PollThread = null;

            // Readonly, so the same dictionary lives as long as the instance. Dispose empties it
            // rather than replacing it.
            m_MapBillTab = new Dictionary<int, BillInfo>();

            // Unopened port object. ClosePort replaces it with a fresh SerialPort after
            // disconnecting, so the one here is not kept across close and reopen.
            m_ComPort = new SerialPort();
            m_ExitEvent = new ManualResetEvent (false);

            // AsyncOperationManager.CreateOperation captures SynchronizationContext.Current at
            // this moment. If the validator is built on a UI thread, posted callbacks run on that
            // thread. With no context, posts go to the thread pool.
            m_AsyncOperation = AsyncOperationManager.CreateOperation(null);
            // Binding each method group once here gives the readonly fields their single delegate
            // instances. They cannot be reassigned after construction.
            m_OnPowerUpCallback = OnPowerUpCallback;
            m_OnInitializingCallback = OnInitializingCallback;
            m_OnIdlingCallback = OnIdlingCallback;
            m_OnAcceptingBillCallback = OnAcceptingBillCallback;
            m_OnStackingBillCallback = OnStackingBillCallback;
            m_OnReturningBillCallback = OnReturningBillCallback;
            m_OnHoldingBillCallback = OnHoldingBillCallback;
            m_OnDisabledCallback = OnDisabledCallback;
            m_OnBusyCallback = OnBusyCallback;
            m_OnRejectingBillCallback = OnRejectingBillCallback;
            m_OnCassetteFullCallback = OnCassetteFullCallback;
            m_OnCassetteRemovedCallback = OnCassetteRemovedCallback;
            m_OnBillJammedCallback = OnBillJammedCallback;
            m_OnCheatedCallback = OnCheatedCallback;
            m_OnPauseCallback = OnPauseCallback;
            m_OnFailureCallback = OnFailureCallback;
            m_OnEscrowBillCallback = OnEscrowBillCallback;
            m_OnBillStackedCallback = OnBillStackedCallback;
            m_OnBillTransferedToStackerback = OnBillTransferedToStackerCllback;
            m_OnBillReturnedCallback = OnBillReturnedCallback;
            m_OnValidatorErrorCallback = OnValidatorErrorCallback;
            m_OnBillDispensedCallback = OnBillDispensedCallback;
            m_OnBillDispensingCallback = OnBillDispensingCallback;
            m_OnFloatedCallback = OnFloatedCallback;
            m_OnFloatingCallback = OnFloatingCallback;
            m_OnEmptyingCallback = OnEmptyingCallback;
            m_OnEmptiedCallback = OnEmptiedCallback;
            m_OnSmartEmptyingCallback = OnSmartEmptyingCallback;
            m_OnSmartEmptiedCallback = OnSmartEmptiedCallback;
            m_OnHopperJammedCallback = OnHopperJammedCallback;
            m_OnIncompleteFloatCallback = OnIncompleteFloatCallback;
            m_OnIncompletePayoutCallback = OnIncompletePatoutCallback;
            m_OnNoteHeldInBezelCallback = OnNoteHeldInBezelCallback;
            m_OnNoteStoredCallback = OnNoteStoredCallback;
            m_OnJamRecoveryCallback = OnJamRecoveryCallback;
            m_OnErrorDuringPayoutCallback = OnErrorDuringPayoutCallback;
            m_OnNoteIntoStoreAtResetCallback = OnNoteIntoStoreAtResetCallback;
            m_OnNoteIntoStackerAtResetCallback = OnNoteIntoStackerAtResetCallback;
            m_OnNoteDispensedAtResetCallback = OnNoteDispensedAtResetCallback;
            m_OnPayoutHaltedCallback = OnPayoutHaltedCallback;
            m_OnResetedCallback = OnResetedCallback;
            m_OnVlaidatorBlockedCallback = OnVlaidatorBlockedCallback;
        }
        #endregion Public constructor

        #region Public computed members
        /// <summary>
        /// Купюроприймач зайнятий виконанням команди
        /// </summary>
        public bool IsBusy => IsReceivingMoney || InHoldingState;

        /// <summary>
        /// Купюроприймач зайнятий вийманням купюри
        /// </summary>
        public bool IsReceivingMoney => ReceivingStates.Contains(CurrentState);

        /// <summary>
        /// Купюроприймач акцептор відключений
        /// </summary>
        public bool IsDisabled => (CurrentState == ValidatorState.Disabled);

        /// <summary>
        /// Empty by default. Derived types can return device-specific text.
        /// </summary>
        public virtual string ExtraParams => string.Empty;

        /// <summary>
        /// Builds "PartNumber (PortName)"; for example, part "AB12" on port "COM3" gives "AB12
        /// (COM3)".
        /// </summary>
        public virtual string DispalayInfo
        {
            get
            {
                try
                {
                    // Both getters are abstract and may throw on a device that is closed or not
                    // identified.
                    return $"{PartNumber} ({PortName})";
                }
                catch (Exception ex)
                {
                    // Any exception is logged and swallowed, so callers get an empty string
                    // instead of a failure.
                    log.Error(ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Стан валідатора НФ (є або немає)
        /// </summary>
        /// <returns>Стан валідатора БНФ</returns>
        public virtual ValidatorBNFState BNFState => ValidatorBNFState.NotSupport;

        /// <summary>
        /// Наявність БНФ
        /// </summary>
        public virtual bool HasBNF => _mValidatorBNFState == ValidatorBNFState.Present;

        /// <summary>
        /// Чи є можливість видачі
        /// </summary>
        public virtual bool IsPayout => false;

        /// <summary>
        /// número de canales de reciclaje
        /// </summary>
        public virtual int PayoutChannels => 0;
        #endregion Public computed members

        #region Protected computed members
        /// <summary>
        /// В купюроприймачі знаходиться купюра у стеку
        /// </summary>
        public virtual bool InHoldingState => (CurrentState == ValidatorState.HoldingBill) ||
                                              ((ValidatorType == Interfaces.CashValidator.Enums.Validators.X2RC) &&
                                               (CurrentState == (ValidatorState) 128));

        /// <summary>
        /// Falls back to false when Settings or ValidatorSettings cannot be resolved, so blocking
        /// is off without configuration.
        /// </summary>
        public virtual bool BlockValidatorOnError => ValidatorSettings?.BlockValidatorOnError ?? false;

        /// <summary>
        /// Null means either "not loaded yet" or "nothing stored". The getter cannot tell these
        /// apart.
        /// </summary>
        private ValidatorState? _blockedStateCache;

        /// <summary>
        /// Persisted blocked state. It is read lazily from local storage under the key
        /// "BlockedState" and written back on every change.
        /// </summary>
        public ValidatorState? BlockedState
        {
            get
            {
                // While the cache is null, every read goes back to storage. If StorageData is
                // null, the cache stays null.
                if (!_blockedStateCache.HasValue)
                    _blockedStateCache = StorageData?.Value<ValidatorState>(nameof(BlockedState));
                return _blockedStateCache;
            }
            set
            {
                // Nullable comparison: assigning the value already cached, including null over
                // null, writes nothing and raises no event.
                if (value == _blockedStateCache)
                    return;
                _blockedStateCache = value;

                // The storage key comes from nameof, so renaming this property would also change
                // the key that existing stored data is read from.
                if (value.HasValue)
                {
                    // Writes the value and saves the whole storage at once, so each change is
                    // saved as it is made.
                    StorageData?.SetValue(nameof(BlockedState), value.Value);
                    StorageManager.Save();
                }
                else
                {
                    // Clearing removes the key instead of storing a null, and then saves.
                    StorageData?.RemoveValue(nameof(BlockedState));
                    StorageManager.Save();
                }

                // Raised on every real change, including clearing. The event args are built inside
                // OnVlaidatorBlocked, which reads BlockedState when it runs. When the call is
                // posted, that read happens later on the target context.
                CallOnVlaidatorBlocked();
            }
        }

        /// <summary>
        /// All three conditions must hold. For example, with the setting on and BlockedState =
        /// BillJammed the result is true. With BlockedState = PowerUpWithBillInStacker, or with the
        /// setting off, it is false.
        /// </summary>
        public bool IsBlocked =>
            BlockValidatorOnError && BlockedState.HasValue &&
            BlockValidatorOnStates.Contains(BlockedState.Value);

        #endregion Protected computed members

        #region Public events
        /// <summary>
        /// Each event is raised only by its matching On... method, on whatever thread calls that
        /// method. With no subscribers, the ?.Invoke does nothing.
        /// </summary>
        public event EventHandler<PowerUpEventArgs> PowerUp;
        public event EventHandler Initializing;
        public event EventHandler Idling;
        public event EventHandler AcceptingBill;
        public event EventHandler StackingBill;
        public event EventHandler ReturningBill;
        public event EventHandler HoldingBill;
        public event EventHandler Disabled;
        public event EventHandler<BusyEventArgs> Busy;
        public event EventHandler<RejectingBillEventArgs> RejectingBill;
        public event EventHandler CassetteFull;
        public event EventHandler CassetteRemoved;
        public event EventHandler<BillJammedEventArgs> BillJammed;
        public event EventHandler Cheated;
        public event EventHandler Pause;
        public event EventHandler<FailureEventArgs> Failure;
        public event EventHandler<EscrowBillEventArgs> EscrowBill;
        public event EventHandler<BillStackedEventArgs> BillStacked;
        public event EventHandler<BillTransferedToStackerEventArgs> BillTransferedToStacker;
        public event EventHandler BillReturned;
        public event EventHandler<ValidatorErrorEventArgs> ValidatorError;
        public event EventHandler<DispensingBillEventArgs> BillDispensed;
        public event EventHandler<DispensingBillEventArgs> BillDispensing;
        public event EventHandler<DispensingBillEventArgs> Floated;

        /// <summary>
        /// Assento en curso
        /// </summary>
        public event EventHandler<DispensingBillEventArgs> Floating;
        public event EventHandler Emptying;
        public event EventHandler Emptied;
        /// <summary>
        /// Vidiation en curso
        /// </summary>
        public event EventHandler<DispensingBillEventArgs> SmartEmptying;
        public event EventHandler<DispensingBillEventArgs> SmartEmptied;
        public event EventHandler<DispensingBillEventArgs> HopperJammed;
        public event EventHandler<IncompleteEventArgs> IncompleteFloat;
        public event EventHandler<IncompleteEventArgs> IncompletePayout;
        public event EventHandler<NoteHeldInBezelEventArgs> NoteHeldInBezel;
        public event EventHandler NoteStored;
        public event EventHandler JamRecovery;
        public event EventHandler<ErrorDuringPayoutEventArgs> ErrorDuringPayout;
        public event EventHandler<DispensingBillEventArgs> NoteIntoStoreAtReset;
        public event EventHandler<DispensingBillEventArgs> NoteIntoStackerAtReset;
        public event EventHandler<DispensingBillEventArgs> NoteDispensedAtReset;
        public event EventHandler<DispensingBillEventArgs> PayoutHalted;
        /// <summary>
        /// Its args carry BlockedState as it is read when OnVlaidatorBlocked runs, so a null value
        /// means the block was cleared.
        /// </summary>
        public event EventHandler<VlaidatorBlockedEventArgs> VlaidatorBlocked;

        /// <summary>
        /// El validador se restableció
        /// </summary>
        public event EventHandler OnResetedEvent;
        #endregion Public events

        #region On-events
        /// <summary>
        /// The On... methods are virtual. An override that does not call the base method stops the
        /// public event from being raised. The ...Callback methods and CallOnVlaidatorBlocked reach
        /// their events only through these methods.
        /// </summary>
        public virtual void OnPowerUp(PowerUpEventArgs e) 
        { 
            PowerUp?.Invoke(this, e);
        }

        public virtual void OnInitializing() 
        { 
            Initializing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnIdling() 
        { 
            Idling?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnAcceptingBill() 
        { 
            AcceptingBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnStackingBill() 
        { 
            StackingBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnReturningBill() 
        { 
            ReturningBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnHoldingBill() 
        { 
            HoldingBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnDisabled() 
        { 
            Disabled?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnBusy(BusyEventArgs e) 
        { 
            Busy?.Invoke(this, e);
        }

        public virtual void OnRejectingBill(RejectingBillEventArgs e) 
        { 
            RejectingBill?.Invoke(this, e);
        }

        public virtual void OnCassetteFull() 
        { 
            CassetteFull?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnCassetteRemoved() 
        { 
            CassetteRemoved?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnBillJammed(BillJammedEventArgs e) 
        { 
            BillJammed?.Invoke(this, e);
        }

        public virtual void OnCheated() 
        { 
            Cheated?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnPause() 
        { 
            Pause?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnFailure(FailureEventArgs e) 
        { 
            Failure?.Invoke(this, e);
        }

        public virtual void OnEscrowBill(EscrowBillEventArgs e) 
        { 
            EscrowBill?.Invoke(this, e);
        }

        public virtual void OnBillStacked(BillStackedEventArgs e) 
        { 
            BillStacked?.Invoke(this, e);
        }

        public virtual void OnBillTransferedToStacker(BillTransferedToStackerEventArgs e) 
        { 
            BillTransferedToStacker?.Invoke(this, e);
        }

        public virtual void OnBillReturned() 
        { 
            BillReturned?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnValidatorError(ValidatorErrorEventArgs e) 
        { 
            ValidatorError?.Invoke(this, e);
        }

        public virtual void OnBillDispensed(DispensingBillEventArgs e) 
        { 
            BillDispensed?.Invoke(this, e);
        }

        public virtual void OnBillDispensing(DispensingBillEventArgs e) 
        { 
            BillDispensing?.Invoke(this, e); 
        }

        public virtual void OnFloating(DispensingBillEventArgs e) 
        { 
            Floating?.Invoke(this, e);
        }

        public virtual void OnFloated(DispensingBillEventArgs e) 
        { 
            Floated?.Invoke(this, e);
        }

        public virtual void OnEmptying() 
        { 
            Emptying?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnEmptied() 
        { 
            Emptied?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnSmartEmptying(DispensingBillEventArgs e) 
        { 
            SmartEmptying?.Invoke(this, e);
        }

        public virtual void OnSmartEmptied(DispensingBillEventArgs e) 
        { 
            SmartEmptied?.Invoke(this, e);
        }

        public virtual void OnHopperJammed(DispensingBillEventArgs e) 
        { 
            HopperJammed?.Invoke(this, e);
        }

        public virtual void OnIncompleteFloat(IncompleteEventArgs e) 
        { 
            IncompleteFloat?.Invoke(this, e);
        }

        public virtual void OnIncompletePayout(IncompleteEventArgs e) 
        { 
            IncompletePayout?.Invoke(this, e);
        }

        public virtual void OnNoteHeldInBezel(NoteHeldInBezelEventArgs e) 
        { 
            NoteHeldInBezel?.Invoke(this, e);
        }

        public virtual void OnNoteStored() 
        { 
            NoteStored?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnJamRecovery() 
        { 
            JamRecovery?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnErrorDuringPayout(ErrorDuringPayoutEventArgs e) 
        { 
            ErrorDuringPayout?.Invoke(this, e);
        }

        public virtual void OnNoteIntoStoreAtReset(DispensingBillEventArgs e) 
        { 
            NoteIntoStoreAtReset?.Invoke(this, e);
        }

        public virtual void OnNoteIntoStackerAtReset(DispensingBillEventArgs e) 
        { 
            NoteIntoStackerAtReset?.Invoke(this, e);
        }

        public virtual void OnNoteDispensedAtReset(DispensingBillEventArgs e) 
        { 
            NoteDispensedAtReset?.Invoke(this, e);
        }

        public virtual void OnPayoutHalted(DispensingBillEventArgs e) 
        { 
            PayoutHalted?.Invoke(this, e);
        }

        public virtual void OnReseted() 
        { 
            OnResetedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads BlockedState, which may load it from storage if the cache is empty.
        /// </summary>
        public virtual void OnVlaidatorBlocked()
        {
            VlaidatorBlocked?.Invoke(this, new VlaidatorBlockedEventArgs(BlockedState));
        }

        #endregion On-events

        #region Public methods
        /// <summary>
        /// Called again by ReInitialization and UnlockValidator after Close. It must therefore work
        /// on an instance that Dispose has already reset.
        /// </summary>
        public abstract void Open();
        
        /// <summary>
        /// Ініціалізація
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Заборонити приймання і виплату купюр (Disable)
        /// </summary>
        public abstract void Disable();

        /// <summary>
        /// Дозволити приймання купюри (Enable)
        /// </summary>
        /// <param name="bEscrow">
        /// true – режим Hold = on (купюра утриметься і буде очікування BillStack команди)
        /// false - режим Hold = off (купюра складається або повертається одразу)</param>
        public abstract void Enable(bool bEscrow);

        /// <summary>
        /// Default for devices without a dataset version: an empty string.
        /// </summary>
        public virtual string GetDatasetVersion()
        {
            return string.Empty;
        }

        /// <summary>
        /// Увімкнути виплату
        /// </summary>
        public virtual bool EnablePayout()
        {
            // False means payout cannot be enabled on this device type.
            return false;
        }

        /// <summary>
        /// вимкнути виплату
        /// </summary>
        public virtual bool DisablePayout()
        {
            // False means payout cannot be disabled on this device type.
            return false;
        }

        /// <summary>
        /// Увімкнути кодер
        /// </summary>
        public virtual void DisplayOn() { }

        /// <summary>
        /// Вимкнути кодер
        /// </summary>
        public virtual void DisplayOff() { }

        /// <summary>
        /// Конфігурація Bezel
        /// </summary>
        public virtual void ConfigureBezel(byte red, byte green, byte blue, bool set = false) { }

        /// <summary>
        /// Кількість купюр на конкретному рівні
        /// </summary>
        /// <param name="denom"></param>
        /// <param name="currency"></param>
        /// <returns></returns>
        public virtual int GetNoteAmount(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            // Returns -1 rather than 0, so callers can tell "count not available" apart from an
            // empty level.
            return -1;
        }

        /// <summary>
        /// Маршрутизація купюр
        /// </summary>
        /// <param name="denom"></param>
        /// <param name="set"></param>
        /// <param name="currency"></param>
        public virtual void SetRouting(int denom, bool set, ValidatorCurrency currency = ValidatorCurrency.UAH) { }

        /// <summary>
        /// Соберать или нет
        /// </summary>
        /// <param name="denom"></param>
        /// <param name="currency"></param>
        /// <returns></returns>
        public virtual bool GetRouting(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            // By default no denomination is routed.
            return false;
        }

        /// <summary>
        /// Выплатить сумму
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="currency"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public virtual bool PayoutAmount(
            int sum, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            // The out parameter must be assigned before returning. The default reports failure
            // with PayoutAmountErrorCode.Other whatever the sum or the isRealPay flag.
            errorCode = PayoutAmountErrorCode.Other;
            return false;
        }

        /// <summary>
        /// Выплатить указанные купюры
        /// </summary>
        /// <param name="denominations"></param>
        /// <param name="currency"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public virtual bool PayoutByDenomination(
            Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            // Same default as PayoutAmount: no bills are paid out, and the error code is Other.
            errorCode = PayoutAmountErrorCode.Other;
            return false;
        }

        /// <summary>
        /// Утриматти указанную сумму
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="minPayout"></param>
        /// <param name="currency"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public virtual bool FloatAmount(
            int sum, int minPayout, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            // Same default as PayoutAmount: no float is done, and the error code is Other.
            errorCode = PayoutAmountErrorCode.Other;
            return false;
        }

        /// <summary>
        /// Выплатить указанные купюры
        /// </summary>
        /// <param name="denominations"></param>
        /// <param name="currency"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public virtual bool FloatByDenomination(
            Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH)
        {
            // Same default as PayoutAmount: nothing is floated by denomination, and the error code
            // is Other.
            errorCode = PayoutAmountErrorCode.Other;
            return false;
        }

        /// <summary>
        /// Количество купюр по денемонациям во всех кассетах
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<int, int> GetAllLevelsNote()
        {
            // A new empty dictionary on each call, so a caller that changes it affects nothing
            // shared.
            return new Dictionary<int, int>();
        }

        /// <summary>
        /// Выдать всё
        /// </summary>
        /// <returns></returns>
        public virtual bool EmptyAll()
        {
            // By default emptying is not supported, and false is returned without raising
            // Emptying.
            return false;
        }

        /// <summary>
        /// expeler todo
        /// </summary>
        /// <returns></returns>
        public virtual bool SmartEmpty()
        {
            // By default smart emptying is not supported, and false is returned.
            return false;
        }

        /// <summary>
        /// Остановить выдачу
        /// </summary>
        /// <returns></returns>
        public virtual bool HaltPayout()
        {
            // By default there is no payout to halt, and false is returned.
            return false;
        }

        /// <summary>
        /// Операция для синхронизации состояния платежного терминала и кассеты
        /// </summary>
        public virtual List<BillsInfo> CashboxPayoutOperationData()
        {
            // A new empty list on each call, meaning no cassette data to sync.
            return new List<BillsInfo>();
        }

        #endregion Публичные методы

        #region Marshaling of the events from the worker thread into the main thread
        /// <summary>
        /// The argument must be a PowerUpEventArgs. Any other type throws InvalidCastException on
        /// the context where the posted callback runs.
        /// </summary>
        public void OnPowerUpCallback(object arg) 
        { 
            OnPowerUp((PowerUpEventArgs)arg);
        }

        /// <summary>
        /// The argument is ignored, so posting null is fine for every callback that raises an
        /// EventArgs.Empty event.
        /// </summary>
        public void OnInitializingCallback(object arg) 
        { 
            OnInitializing();
        }

        public void OnIdlingCallback(object arg) 
        { 
            OnIdling();
        }

        public void OnAcceptingBillCallback(object arg) 
        { 
            OnAcceptingBill();
        }

        public void OnStackingBillCallback(object arg) 
        { 
            OnStackingBill();
        }

        public void OnReturningBillCallback(object arg) 
        { 
            OnReturningBill();
        }

        public void OnHoldingBillCallback(object arg) 
        { 
            OnHoldingBill();
        }

        public void OnDisabledCallback(object arg) 
        { 
            OnDisabled();
        }

        public void OnBusyCallback(object arg) 
        { 
            OnBusy((BusyEventArgs)arg);
        }

        public void OnRejectingBillCallback(object arg) 
        { 
            OnRejectingBill((RejectingBillEventArgs)arg);
        }

        public void OnCassetteFullCallback(object arg) 
        { 
            OnCassetteFull();
        }

        public void OnCassetteRemovedCallback(object arg) 
        { 
            OnCassetteRemoved();
        }

        public void OnBillJammedCallback(object arg) 
        { 
            OnBillJammed((BillJammedEventArgs)arg);
        }

        public void OnCheatedCallback(object arg) 
        { 
            OnCheated();
        }

        public void OnPauseCallback(object arg) 
        { 
            OnPause();
        }

        public void OnFailureCallback(object arg) 
        { 
            OnFailure((FailureEventArgs)arg);
        }

        public void OnEscrowBillCallback(object arg) 
        { 
            OnEscrowBill((EscrowBillEventArgs)arg);
        }
 
        public void OnBillStackedCallback(object arg) 
        { 
            OnBillStacked((BillStackedEventArgs)arg);
        }

        /// <summary>
        /// Casts its argument to BillTransferedToStackerEventArgs before passing it to
        /// OnBillTransferedToStacker.
        /// </summary>
        public void OnBillTransferedToStackerCllback(object arg) 
        { 
            OnBillTransferedToStacker((BillTransferedToStackerEventArgs)arg);
        }

        public void OnBillReturnedCallback(object arg) 
        { 
            OnBillReturned();
        }

        public void OnValidatorErrorCallback(object arg) 
        { 
            OnValidatorError((ValidatorErrorEventArgs)arg);
        }

        public void OnBillDispensedCallback(object arg) 
        { 
            OnBillDispensed((DispensingBillEventArgs)arg);
        }

        public void OnBillDispensingCallback(object arg) 
        { 
            OnBillDispensing((DispensingBillEventArgs)arg);
        }

        public void OnFloatedCallback(object arg) 
        { 
            OnFloated((DispensingBillEventArgs)arg);
        }

        public void OnFloatingCallback(object arg) 
        { 
            OnFloating((DispensingBillEventArgs)arg);
        }

        public void OnEmptyingCallback(object arg) 
        { 
            OnEmptying();
        }

        public void OnEmptiedCallback(object arg) 
        { 
            OnEmptied();
        }

        public void OnSmartEmptyingCallback(object arg) 
        { 
            OnSmartEmptying((DispensingBillEventArgs)arg);
        }

        public void OnSmartEmptiedCallback(object arg) 
        { 
            OnSmartEmptied((DispensingBillEventArgs)arg);
        }

        public void OnHopperJammedCallback(object arg) 
        { 
            OnHopperJammed((DispensingBillEventArgs)arg);
        }

        public void OnIncompleteFloatCallback(object arg) 
        { 
            OnIncompleteFloat((IncompleteEventArgs)arg);
        }

        /// <summary>
        /// Raises IncompletePayout. The argument must be an IncompleteEventArgs.
        /// </summary>
        public void OnIncompletePatoutCallback(object arg) 
        { 
            OnIncompletePayout((IncompleteEventArgs)arg);
        }

        public void OnNoteHeldInBezelCallback(object arg) 
        { 
            OnNoteHeldInBezel((NoteHeldInBezelEventArgs)arg);
        }

        public void OnNoteStoredCallback(object arg) 
        { 
            OnNoteStored();
        }

        public void OnJamRecoveryCallback(object arg) 
        { 
            OnJamRecovery();
        }

        public void OnErrorDuringPayoutCallback(object arg) 
        { 
            OnErrorDuringPayout((ErrorDuringPayoutEventArgs)arg);
        }

        public void OnNoteIntoStoreAtResetCallback(object arg) 
        { 
            OnNoteIntoStoreAtReset((DispensingBillEventArgs)arg);
        }

        public void OnNoteIntoStackerAtResetCallback(object arg)
        { 
            OnNoteIntoStackerAtReset((DispensingBillEventArgs)arg);
        }

        public void OnNoteDispensedAtResetCallback(object arg) 
        { 
            OnNoteDispensedAtReset((DispensingBillEventArgs)arg);
        }

        public void OnPayoutHaltedCallback(object arg) 
        { 
            OnPayoutHalted((DispensingBillEventArgs)arg);
        }

        public void OnResetedCallback(object arg) 
        { 
            OnReseted();
        }

        /// <summary>
        /// The argument is ignored. The event args are built from BlockedState inside
        /// OnVlaidatorBlocked.
        /// </summary>
        public void OnVlaidatorBlockedCallback(object arg)
        {
            OnVlaidatorBlocked();
        }

        #endregion Marshaling

        #region Protected methods
        /// <summary>
        /// Device-specific commands that derived types implement over m_ComPort.
        /// </summary>
        public abstract bool Identify();
        public abstract void StackBill();
        public abstract void ReturnBill();
        public abstract void HoldBill();
        /// <summary>
        /// Закрыть порт
        /// </summary>
        public virtual void Close()
        {
            // Close is only Dispose. Dispose keeps the events, AsyncOperation and callbacks, so
            // the same instance can be opened again afterwards.
            Dispose();
        }
        /// <summary>
        /// Disconnects the current port while holding a lock on that port object, then swaps in a
        /// new unopened SerialPort.
        /// </summary>
        public void ClosePort()
        {
            try
            {
                lock (m_ComPort)
                {
                    // When IsOpen is false, nothing is done and nothing is thrown.
                    if (IsOpen)
                    {
                        SerialPortFixer.SafeDisconnect(m_ComPort);
                        // The new SerialPort has default settings. The next Open must set the port
                        // name, baud rate and timeouts again.
                        m_ComPort = new SerialPort();
                    }
                }
            }
            catch(Exception e) {
                // Any failure becomes a ValidatorException with CommonPortError. Only the original
                // message is carried over, not the inner exception.
                throw new ValidatorException(ValidatorStatusCode.CommonPortError, e.Message);
            }
        }

        /// <summary>
        /// Переинициализация валидатора
        /// </summary>
        /// <returns>true - переинициализация прошла успешно</returns>
        public virtual bool ReInitialization()
        {
            // Closes and reopens in that order, so the port and poll thread are released before
            // Open claims them again.
            try
            {
                Close();
                Open();
                return true;
            }
            catch (Exception e)
            {
                // Exceptions from either Close or Open are logged here and reported as false, not
                // rethrown.
                log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Derived types fill m_MapBillTab. Dispose empties it again.
        /// </summary>
        public abstract void InitializeBillTable();

        public abstract void UpdateBillTable();

        public abstract bool IsBillSupported(int index);

        public abstract BillInfo GetBillInfo(int index);

        public abstract BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency);

        public abstract string GetRejectCodeDescr(ValidatorRejectCode code);

        public abstract string GetFailureCodeDescr(ValidatorFailureCode code);

        /// <summary>
        /// Определение индекса купюры по ее денемонации
        /// </summary>
        /// <param name="ulDenom">Денемонация купюры</param>
        /// <param name="validatorCurrency">Currency</param>
        /// <returns>Индекс купюры</returns>
        public abstract int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency);

        /// <summary>
        /// Определение валюты по ее коду
        /// </summary>
        /// <param name="countryCode">Код ISO 3166-1 альфа-2</param>
        /// <returns>Код валюты</returns>
        public abstract ValidatorCurrency GetCurrency(char[] countryCode);

        /// <summary>
        /// Опрос состояния валидатора
        /// </summary>
        /// <param name="validatorState">Состояние валидатора</param>
        public abstract void Poll(ref ValidatorState validatorState, ref byte data);

        /// <summary>
        /// Multi-response poll overload. The default does nothing and leaves all ref arguments as
        /// they were.
        /// </summary>
        public virtual void Poll(ref ValidatorState validatorState, ref object data, ref List<PollResponse> states) { }

        /// <summary>
        /// Определение типа валидатора
        /// </summary>
        public abstract void Detect();
        
        /// <summary>
        /// When IsOpen is false, the whole method does nothing, including stopping the poll thread.
        /// </summary>
        public virtual void Dispose()
        {
            if (IsOpen)
            {
                // Must not run on m_PollThread itself, because Join on the current thread never
                // returns. UnlockValidator checks the thread before calling Close.
                if (m_PollThread != null && m_PollThread.IsAlive)
                {
                    // Signal, then wait: Join blocks the caller until the poll thread has
                    // finished.
                    m_ExitEvent.Set();
                    m_PollThread.Join();
                    // Reset so that a poll thread started by a later Open does not see the exit
                    // signal at once.
                    m_ExitEvent.Reset();
                }

                // The port is closed first and its name released after. If ClosePort throws, the
                // name is not released and the reset below does not run.
                ClosePort();
                SerialPortManager.ReleasePort(PortName);
                
                // Emptied here; the dictionary stays empty until the bill table is built again.
                m_MapBillTab.Clear();

                _mValidatorCurState = ValidatorState.None;

                // Fresh buffers of the same sizes as in the constructor, so no bytes from the
                // previous session remain.
                m_CmdBuf = new byte[m_MaxBufLen];
                m_RspBuf = new byte[m_MaxBufLen];
                m_PartNum = new byte[16];
                m_SerialNum = new byte[14];
                m_AssetNum = new byte[7];
            }
        }

        /// <summary>
        /// With m_CallEventsAsync set, the event is posted to the context captured in the
        /// constructor and the caller does not wait. Otherwise it is raised right away on the
        /// calling thread.
        /// </summary>
        protected void CallOnVlaidatorBlocked()
        {
            if (m_CallEventsAsync)
                m_AsyncOperation.Post(m_OnVlaidatorBlockedCallback, null);
            else
                OnVlaidatorBlocked();
        }

        #endregion Protected methods

        #region Public methods
        /// <summary>
        /// Returns false if nothing is blocked. Otherwise it clears the stored block, which saves
        /// storage and raises VlaidatorBlocked, and returns true.
        /// </summary>
        public virtual bool UnlockValidator()
        {
            // The getter may load the value from storage first, so a block saved in an earlier run
            // is seen here too.
            if (BlockedState == null)
            {
                log.Warn("UnlockValidator called while validator is not blocked");
                return false;
            }

            log.Warn($"Розблокування валідатора з станом: {BlockedState}");
            
            // Goes through the setter, which removes the storage key, saves, and raises the
            // blocked event with a null state.
            BlockedState = null;

            // If m_PollThread is null, every calling thread differs from it, so the port is always
            // reopened.
            if (Thread.CurrentThread != m_PollThread)
            {
                // Exceptions from Close or Open are not caught here and reach the caller after
                // BlockedState has already been cleared.
                Close();
                // Fixed 500 ms pause between close and reopen. The calling thread is blocked for
                // that time.
                Thread.Sleep(500);
                Open();
            }

            // When called on the poll thread, only the stored state is cleared and the port stays
            // as it was, yet true is still returned.
            return true;
        }
        #endregion Public methods
    }
}
