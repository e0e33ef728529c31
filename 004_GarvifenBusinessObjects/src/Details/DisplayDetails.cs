namespace Garvifen.BusinessObjects.Details
{
    /// <summary>
    /// Реквизит платежа для отображения клиенту: переменная и значение, которое показывается вместо
    /// ее собственного (например, маскированный номер карты).
    /// </summary>
    public class DisplayDetails
    {
        private readonly string _value;

        public DisplayDetails(Variable variable, string value)
        {
            Variable = variable;
            _value = value;
        }

        public Variable Variable { get; private set; }

        /// <summary>
        /// Показываемое значение: заданное, иначе значение переменной.
        /// </summary>
        public string Value => _value ?? Variable?.Value?.ToString();

        public string DisplayKey => Variable?.KeyDislayValue;

        public int? Uid => Variable?.Uid;

        public int? SortOrder => Variable?.SortOrder;

        public bool? ShowOnlyOnFullDetails => Variable?.ShowOnlyOnFullDetails;
    }
}
