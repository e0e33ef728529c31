using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// Поле генерической страницы: ключ и введенное значение. Виды полей (например, QrProperty)
    /// наследуют его и сами задают, как их значение записывается в переменную платежа.
    /// </summary>
    [JsonConverter(typeof(PropertyJsonConverter))]
    public class Property
    {
        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Вид поля в JSON: имя класса (например, "QrProperty"). По нему PropertyJsonConverter
        /// создает нужный класс; поле без вида читается как SimpleProperty.
        /// </summary>
        public string Type => GetType().Name;

        /// <summary>
        /// Подпись поля на странице.
        /// </summary>
        public string DisplayValue { get; set; }

        public string DetailedDescription { get; set; }

        /// <summary>
        /// Обязательное поле: пустым не дает перейти дальше. Если сервер не прислал признак, поле
        /// обязательное.
        /// </summary>
        public bool IsRequired { get; set; } = true;

        public bool IsAutoProcced { get; set; }

        /// <summary>
        /// Значение поля в том виде, в каком оно сохраняется в переменной платежа.
        /// </summary>
        public virtual string SerializeValue()
        {
            return Value;
        }
    }
}
