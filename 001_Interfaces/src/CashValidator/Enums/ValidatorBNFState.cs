namespace Interfaces.CashValidator.Enums
{
    public enum ValidatorBNFState
    {
        /// <summary>
        /// Value 0, so a field that has never been assigned reads as Unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// нормальное состояние
        /// </summary>
        OK,

        /// <summary>
        /// модуль отсутствует
        /// </summary>
        NotAttached,

        /// <summary>
        /// модуль не в порядке
        /// </summary>
        Error,

        /// <summary>
        /// Other names: no BNF state known (or the device has none), present and working, a module
        /// error, and a module that is not attached.
        /// </summary>
        None = Unknown,
        UNDEF = Unknown,
        NotSupport = Unknown,
        Present = OK,
        BNF_OK = OK,
        BNF_ERROR = Error,
        SLAVE_ERROR = NotAttached
    };
}
