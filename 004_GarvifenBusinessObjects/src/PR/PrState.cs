namespace Garvifen.BusinessObjects.PR
{
    /// <summary>
    /// State of the payments receiver. Several modules name the same state differently: the idle
    /// state is Idle, PR_STATE_IDLE, PR_IDLESTATE and PrIdling; the error state Error and PrError;
    /// taking money Receiving and ReceivingPayment.
    /// </summary>
    public enum PrState
    {
        Idle,
        PR_STATE_IDLE = Idle,
        PR_IDLESTATE = Idle,
        PrIdling = Idle,
        Error,
        PrError = Error,
        Receiving,
        ReceivingPayment = Receiving,
        Ready,
        Enabled,
        Disabled,
        Disconnected,
        Busy,
        Prepare,
        HasService,
        ServiceChoice,
        Validation,
        WaitValidateFlag,
        WaitForReady,
        WaitForPayments,
        PaymentProcess,
        Paying,
        PosTerminal,
        DebugOnly,
        Unlocking,
        Collecting,
        AutoCollecting,
        StacknowledgeAll,
        ManualMovePayoutCash,
        MoveAllBillsFromPayOutToStacker,
        DispatchOutMoneyProcessing,
        DispatchOutMoneyStackerFull,
        OnCassetteExhausted,
        CashLow,
        CashIsNotInit,
        CashInitInProgress,
        CashInitError,
        PreparationPayout,
        PrPayout,
        PR_PAYM,
        PR_PAYMNCHARGE,
        PR_PAYRECV
    }
}
