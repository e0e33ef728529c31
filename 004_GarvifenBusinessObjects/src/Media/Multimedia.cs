using System;
using System.IO;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Media
{
    /// <summary>
    /// Мультимедийный файл (изображение, видео) из каталога терминала.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Multimedia", Namespace = "")]
    public class Multimedia : IMultimedia
    {
        /// <summary>
        /// Корень системного диска, на котором лежит папка программы.
        /// </summary>
        public static readonly string SystemDirectory = Path.GetPathRoot(
            string.IsNullOrEmpty(Environment.SystemDirectory) ? AppDomain.CurrentDomain.BaseDirectory : Environment.SystemDirectory);

        private const string ProjectFolder = "Dispatcher";

        [DataMember]
        public decimal MultimediaId { get; set; }

        [DataMember]
        public string MultimediaName { get; set; }

        [DataMember]
        public string MultimediaCatalog { get; set; }

        [DataMember]
        public string MultimediaMd5 { get; set; }

        [DataMember]
        public decimal MultimediaTypeId { get; set; }

        /// <summary>
        /// Полный путь к файлу на терминале: папка программы на системном диске, каталог, имя файла.
        /// </summary>
        public int DownloadResultId { get; set; }

        public string ErrorMessage { get; set; }

        public bool HasError => DownloadResultId != 0;

        public string LocalPath => Path.Combine(SystemDirectory, ProjectFolder,
            (MultimediaCatalog ?? string.Empty).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar),
            MultimediaName ?? string.Empty);
    }
}
