namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Status a payment is closed with when it is not paid the usual way.
    /// </summary>
    public enum StatusCodes
    {
        PayoutNotAllowed,
        AuthTransactionTimeoutExceeded,
        OperatorInvaluabilityException,
        Refund,
        CompleteError
    }
}
