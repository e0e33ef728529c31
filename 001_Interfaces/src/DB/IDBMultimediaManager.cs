using System.Collections.Generic;
using Garvifen.BusinessObjects.Media;

namespace Interfaces.DB
{
    public interface IDBMultimediaManager
    {
        /// <summary>
        /// Overloaded on decimal and int ids; an int argument binds to the int overload.
        /// </summary>
        Multimedia GetMultimedia(decimal id);

        Multimedia GetMultimedia(int id);

        List<IMultimedia> MultimediasForService(int servId);

        void UpdateMultimedia<T>(IEnumerable<T> multimedias) where T : IMultimedia;
    }
}
