namespace Garvifen.BusinessObjects.Validation
{
    /// <summary>
    /// State of a requisites validation. The validator raises Success, Failed and FailedPending;
    /// the screens read them under other names too: Ok, NoError and Complete are Success, Fail is
    /// Failed, Error and Timeout are FailedPending (no answer, or an error on the way).
    /// </summary>
    public enum ValidationStatus
    {
        None,
        Success,
        Failed,
        FailedPending,
        Ok = Success,
        NoError = Success,
        Complete = Success,
        Fail = Failed,
        Error = FailedPending,
        Timeout = FailedPending
    }
}
