namespace Garvifen.BusinessObjects.Client
{
    /// <summary>
    /// Одно значение для автодополнения поля ввода ("auto_complete_values" в ответе сервера),
    /// с названием на каждом языке.
    /// </summary>
    public class AutoCompleteValues
    {
        public string Id { get; set; }

        public string NameUa { get; set; }

        public string NameRu { get; set; }

        public string NameEn { get; set; }
    }
}
