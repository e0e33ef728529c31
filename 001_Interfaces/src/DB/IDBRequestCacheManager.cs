using Garvifen.BusinessObjects.NonCashPayments;

namespace Interfaces.DB
{
    public interface IDBRequestCacheManager
    {
        /// <summary>
        /// Looks up the answer that SaveCachedRequest stored for a validation request.
        /// </summary>
        OutValidateArgs GetCachedRequest(InValidateArgs validateArgs);

        void SaveCachedRequest(InValidateArgs inValidateArgs, OutValidateArgs outValidateArgs);

        void ClearCachedRequests();
    }
}
