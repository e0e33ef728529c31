namespace Garvifen.BusinessObjects.Payouts
{
    /// <summary>
    /// Why bills moved between the validator's boxes (BILL_MOVE_HISTORY.move_type).
    /// </summary>
    public enum BillMoveType
    {
        FromUser,
        Payment,
        ServiceOperation,
        CasetteExhausted,
        CashLow,
        BillMoveTypeStorage,
        BillMoveTypeRejectBox
    }
}
