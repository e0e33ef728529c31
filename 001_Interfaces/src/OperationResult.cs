namespace Interfaces
{
    /// <summary>
    /// Outcome of a device command reported through CommandResult. Ok, OK and Success are one
    /// value: CommandResult(value) sets Ok and the readers' handlers check any of the three names.
    /// </summary>
    public enum OperationResult
    {
        Ok,
        OK = Ok,
        Success = Ok,
        SuccessWithAlarm,
        CardAlreadyUsedOrNoMoneyLeft,
        Error
    }
}
