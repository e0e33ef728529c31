using System.Collections.Generic;
using Garvifen.BusinessObjects.UiResources;

namespace Interfaces.DB
{
    /// <summary>
    /// UI resource overrides, which are cleared, read back or replaced as a whole set.
    /// </summary>
    public interface IDBUiResourcesManager
    {
        void ClearOverrideResources();

        IEnumerable<UiResource> GetOverrideResources();

        void UpdateOverrideResources(IEnumerable<UiResource> overrideResources);
    }
}
