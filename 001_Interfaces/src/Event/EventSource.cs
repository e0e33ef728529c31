namespace Interfaces.Event
{
    /// <summary>
    /// Source of an entry in the event log (EVENT_LOG.event_src_id).
    /// </summary>
    public enum EventSource
    {
        /// <summary>
        /// No member has an explicit value, so each member's number is its position. Inserting or
        /// reordering members shifts every later stored source id.
        /// </summary>
        Ad,
        AdService,
        BillAcceptor,
        CnsKit,
        ControlPanel,
        CryptoKeys,
        DBManager,
        DISPLAY,
        Database,
        DevicePos,
        Dispatcher,
        ES_PAYMENT_RECEIVER,
        Encashment,
        EventCodeCancel,
        EventCodeInsert,
        ExternalPaymentAppLauncherWish,
        GP_PRINTER,
        Garvifen,
        Hardware,
        MAIN_COMPONENT,
        MSG,
        Network,
        NfcCardReader,
        Payment,
        PaymentModule,
        Payout,
        Printer,
        SPF_Application_SRC,
        SystemAgent,
        SystemDispatcher,
        Terminal,
        TerminalDbLayer,
        TerminalMain,
        TerminalMoneyAcceptor,
        TerminalReceiver,
        USTC,
        Unspecified,
        Validator,
    }
}
