using Garvifen.BusinessObjects;
using System.Collections.Generic;

namespace Interfaces.DB
{
    /// <summary>
    /// Deletes buttons by id and lists the stored button hashes.
    /// </summary>
    public interface IDBButtonsManager
    {
        void DeleteButton(int buttonId);

        List<ButtonHash> GetButtonHashes();
    }
}
