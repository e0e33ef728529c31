namespace Garvifen.BusinessObjects.PR
{
    /// <summary>
    /// State of the payments receiver. Several modules name the same state differently, and each
    /// other name follows the one it stands for: at rest Idle (also CashIsNotInit and DebugOnly,
    /// the state the card payment page leaves the receiver in when it closes); put out of work by
    /// an error Error (also Disabled); taking money Receiving (also PaymentProcess, Paying, PrPayout,
    /// Busy and Ready); a validated service waiting for money HasService (Enabled, and
    /// CashInitInProgress: taking none); the requisites being validated Collecting
    /// (WaitValidateFlag); the payments being closed Validation (WaitForPayments).
    /// </summary>
    public enum PrState
    {
        Idle,
        PR_STATE_IDLE = Idle,
        PR_IDLESTATE = Idle,
        PrIdling = Idle,
        CashIsNotInit = Idle,
        DebugOnly = Idle,
        Error,
        PrError = Error,
        CashInitError = Error,
        Disabled = Error,
        Receiving,
        ReceivingPayment = Receiving,
        PaymentProcess = Receiving,
        Paying = Receiving,
        PrPayout = Receiving,
        Busy = Receiving,
        Ready = Receiving,
        HasService,
        Enabled = HasService,
        CashInitInProgress = HasService,
        Collecting,
        WaitValidateFlag = Collecting,
        Validation,
        WaitForPayments = Validation,
        Disconnected,
        Prepare,
        ServiceChoice,
        WaitForReady,
        PosTerminal,
        Unlocking,
        AutoCollecting,
        StacknowledgeAll,
        ManualMovePayoutCash,
        MoveAllBillsFromPayOutToStacker,
        DispatchOutMoneyProcessing,
        DispatchOutMoneyStackerFull,
        OnCassetteExhausted,
        CashLow,
        PreparationPayout,
        PR_PAYM,
        PR_PAYMNCHARGE,
        PR_PAYRECV
    }
}
