using Garvifen.BusinessObjects.Bigmir;
using Garvifen.BusinessObjects.PlayList;
using System.Collections.Generic;

namespace Interfaces.DB
{
    /// <summary>
    /// Представляет менеджер для рекламных объявлений
    /// </summary>
    public interface IDBAdvertisementManager
    {
        /// <summary>
        /// Возвращает количество файлов в плейлисте
        /// </summary>
        int PlayListFilesCount { get; }

        /// <summary>
        /// Возвращает файлы плейлиста
        /// </summary>
        List<PlayListItem> PlayListFiles { get; }

        /// <summary>
        /// Возвращает новости
        /// </summary>
        List<string> News { get; }

        /// <summary>
        /// Read side of UpdateBigmirWeather, with the same element type.
        /// </summary>
        List<BigmirWeather> BigmirWeather { get; }

        /// <summary>
        /// Read side of UpdateCurrencyRates, with the same element type.
        /// </summary>
        List<BigmirCurrencyRate> CurrencyRates { get; }

        /// <summary>
        /// Обновляет плейлист
        /// </summary>
        /// <param name="playList">Плейлист для сохранения</param>
        void UpdatePlayList(List<PlayListItem> playList);

        /// <summary>
        /// Обновляет новости
        /// </summary>
        /// <param name="news"></param>
        void UpdateNews(IList<BigmirNews> news);

        void UpdateBigmirWeather(List<BigmirWeather> weathers);

        void UpdateCurrencyRates(List<BigmirCurrencyRate> rates);
    }
}
