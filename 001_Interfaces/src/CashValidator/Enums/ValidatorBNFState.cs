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
        Error
    };
}
