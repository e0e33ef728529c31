using System.Collections.Generic;
using System.Threading;
using Garvifen.BusinessObjects.Media;

namespace Interfaces.Network.Loader
{
    /// <summary>
    /// The two BeginDownload overloads count success differently. The collection form counts
    /// downloaded files even if they fail the check, while the single form is true only after the
    /// check passes. The default token equals CancellationToken.None and never cancels.
    /// </summary>
    public interface IMultimediaDownloadManager
    {
        /// <summary>
        /// Начать скачивание требуемых файлов.
        /// </summary>
        /// <param name="multimedias">Коллекция требуемых файлов медииконтента</param>
        /// <param name="cancellationToken">Датчик запроса на отмену данной операции</param>
        /// <returns>Количество скаченых файлов, не смотря на проверку</returns>
        int BeginDownload<T>(ICollection<T> multimedias, CancellationToken cancellationToken = default(CancellationToken)) where T : IMultimedia;

        /// <summary>
        /// Начать скачивание требуемого файлов.
        /// </summary>
        /// <param name="multimedia">Требуемый файл медиаконтента</param>
        /// <param name="cancellationToken">Датчик запроса на отмену данной операции</param>
        /// <returns>Значения истина, если файл скачался и прошел проверку</returns>
        bool BeginDownload<T>(T multimedia, CancellationToken cancellationToken = default (CancellationToken)) where T : IMultimedia;

        /// <summary>
        /// Проверяет валидность файла медиаконтента. 
        /// </summary>
        /// <param name="multimedia">Файл для проверки</param>
        /// <returns>Результат проверки. TRUE - файл корректен.</returns>
        bool ValidateMediaFile<T>(T multimedia) where T : IMultimedia;
    }
}
