namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Texts of the money transfer screens, named in code; a member's value is the text's uid in
    /// the language table (used for OverrideUids and the message boxes).
    /// </summary>
    public enum ResourceBindingUids
    {
        SumEnter_MoneyTransfer,
        RefundMoneyConfirmation,
        TransferRefundConfirmed,
        AddingCardSuccess,
        OperationConfirmation,
        SmsConfirmPage_SubHeader_MoneyTransferReceive
    }
}
