using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties
{
    /// <summary>
    /// Список услуг "service_list" (JSON от сервера) с настройками поля ввода, через которое
    /// клиент ищет услугу по номеру. Незаданные значения берутся по умолчанию у вызывающего.
    /// </summary>
    public class GenericServiceItems
    {
        public List<GenericServiceItem> Items { get; set; }

        /// <summary>
        /// Имя переменной, в которую записывается выбранная услуга.
        /// </summary>
        public string SelectedServiceKey { get; set; }

        public int? MaxChars { get; set; }

        public string ProcessMask { get; set; }

        public string CompleteMask { get; set; }

        public string FullMask { get; set; }

        public int? InputLabelUid { get; set; }

        public int? InputTagUid { get; set; }
    }
}
