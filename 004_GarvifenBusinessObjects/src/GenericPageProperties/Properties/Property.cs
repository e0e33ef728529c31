namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// Поле генерической страницы: ключ и введенное значение. Виды полей (например, QrProperty)
    /// наследуют его и сами задают, как их значение записывается в переменную платежа.
    /// </summary>
    public class Property
    {
        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Значение поля в том виде, в каком оно сохраняется в переменной платежа.
        /// </summary>
        public virtual string SerializeValue()
        {
            return Value;
        }
    }
}
